/*
 * Plain holder pairing a seal's id, its iTextSharp image and its seal data string, each exposed
 * through a lowercase property over a private field.
 */
using iTextSharp.text;

namespace TorsaLio
{
    class SealInfo
    {
        string SealId;

        public string sealid
        {
            get { return SealId; }
            set { SealId = value; }
        }

        iTextSharp.text.Image Image;

        public iTextSharp.text.Image image
        {
            get { return Image; }
            set { Image = value; }
        }
        string Seseal;
        public string seseal
        {
            get { return Seseal; }
            set { Seseal = value; }
        }
    }
}
