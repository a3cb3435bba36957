/*
 * Shows a borderless 400 by 200 dialog with an information icon, a message label and a footer of
 * one or two flat buttons, and reports the clicked button through DialogResult. The constructor
 * does all layout, CreateButton gives every button the same style, the MouseDown handler lets the
 * user drag the window by its body, and OnPaint draws a blue frame in place of the missing system
 * border.
 */
using System.Windows.Forms;
using System.Drawing;

public class CustomMessageBox : Form
{
    private Label messageLabel;
    private Button yesButton;
    private Button noButton;
    private PictureBox iconPictureBox;
    private Panel buttonPanel;
    private Panel contentPanel;

    /// <summary>
    /// Only YesNo produces two buttons; every other value, OKCancel included, gets a single button
    /// that returns OK.
    /// </summary>
    public CustomMessageBox(string message, string title = "提示", MessageBoxButtons buttons = MessageBoxButtons.OK)
    {
        // 基本窗体设置
        this.FormBorderStyle = FormBorderStyle.None;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Size = new Size(400, 200);
        this.BackColor = Color.White;
        // 留出边框的位置，面板不盖住 OnPaint 画的边框
        this.Padding = new Padding(2);

        // 创建内容面板
        contentPanel = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(20)
        };

        // 图标
        iconPictureBox = new PictureBox
        {
            Size = new Size(32, 32),
            Location = new Point(20, 20),
            SizeMode = PictureBoxSizeMode.StretchImage,
            Image = SystemIcons.Information.ToBitmap()
        };

        // 消息标签
        messageLabel = new Label
        {
            Text = message,
            AutoSize = false,
            Size = new Size(300, 80),
            Location = new Point(70, 20),
            Font = new Font("微软雅黑", 10),
            TextAlign = ContentAlignment.MiddleLeft
        };

        // 创建按钮面板
        buttonPanel = new Panel
        {
            Dock = DockStyle.Bottom,
            Width = this.ClientSize.Width,
            Height = 60,
            BackColor = Color.WhiteSmoke
        };

        // 根据按钮类型创建按钮
        if (buttons == MessageBoxButtons.YesNo)
        {
            // The blue button returns Yes and the grey one returns No.
            yesButton = CreateButton("继续", Color.FromArgb(0, 122, 204));
            noButton = CreateButton("取消", Color.FromArgb(108, 117, 125));

            // 调整按钮位置
            yesButton.Location = new Point(buttonPanel.Width / 2 - 150, 15);
            noButton.Location = new Point(buttonPanel.Width / 2 + 30, 15);
            buttonPanel.Controls.AddRange(new Control[] { yesButton, noButton });

            // DialogResult is set before Close so that ShowDialog hands this value back to the
            // caller.
            yesButton.Click += (s, e) => { this.DialogResult = DialogResult.Yes; this.Close(); };
            noButton.Click += (s, e) => { this.DialogResult = DialogResult.No; this.Close(); };
        }
        else
        {
            yesButton = CreateButton("确定", Color.FromArgb(0, 122, 204));
            yesButton.Location = new Point(buttonPanel.Width / 2 - 50, 15);
            buttonPanel.Controls.Add(yesButton);
            yesButton.Click += (s, e) => { this.DialogResult = DialogResult.OK; this.Close(); };
        }

        // 添加所有控件
        contentPanel.Controls.AddRange(new Control[] { iconPictureBox, messageLabel });
        // contentPanel is added first, which puts it at the front of the z-order. Docking runs
        // from the back, so buttonPanel claims the bottom 60 px before contentPanel fills what is
        // left.
        this.Controls.AddRange(new Control[] { contentPanel, buttonPanel });

        // 添加拖动功能
        contentPanel.MouseDown += (s, e) =>
        {
            if (e.Button == MouseButtons.Left)
            {
                NativeMethods.ReleaseCapture();
                // Capture is released first so that the message sent next to this window's own
                // handle can take over the pressed left button and drag the borderless form.
                NativeMethods.SendMessage(this.Handle, 0xA1, 0x2, 0);
            }
        };
    }

    // 创建按钮的辅助方法
    private Button CreateButton(string text, Color backColor)
    {
        Button button = new Button
        {
            Text = text,
            Size = new Size(100, 35),
            FlatStyle = FlatStyle.Flat,
            BackColor = backColor,
            ForeColor = Color.White,
            Font = new Font("微软雅黑", 9),
            Cursor = Cursors.Hand
        };
        // A zero border width removes the flat style's outline, so only the fill colour shows.
        button.FlatAppearance.BorderSize = 0;
        return button;
    }

    // 添加边框
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using (Pen pen = new Pen(Color.FromArgb(0, 122, 204), 2))
        {
            // Width and height are each reduced by 1 because DrawRectangle covers one pixel past
            // its size. On the 400 by 200 form the frame runs from 0,0 to 399,199.
            e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
        }
    }
}
