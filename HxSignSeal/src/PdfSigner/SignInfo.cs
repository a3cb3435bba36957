namespace PdfSigner
{
    //骑缝章预签信息
    public class SignInfo
    {
    }
}
