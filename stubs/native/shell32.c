/* Stands in for Windows' shell32.dll SHGetFileInfo: a blank 16x16 icon as a libgdiplus bitmap, the HICON that Mono's Icon.FromHandle takes. */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
extern int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
extern int GdipDisposeImage(void *image);
extern int GdiplusStartup(unsigned long *token, const void *input, void *output);

/* psfi points at SHFILEINFO, whose first field is hIcon. */
void *SHGetFileInfo(const char *pszPath, unsigned int dwFileAttributes, void **psfi, unsigned int cbSizeFileInfo, unsigned int uFlags)
{
    void *bitmap;
    int st = GdipCreateBitmapFromScan0(16, 16, 0, 0x26200A /* PixelFormat32bppARGB */, 0, &bitmap);
    if (st == 18) /* GdiplusNotInitialized: System.Drawing not used yet in this process */
    {
        unsigned long token;
        struct { unsigned int version; void *callback; int suppressThread, suppressCodecs; } input = { 1 };
        GdiplusStartup(&token, &input, 0);
        st = GdipCreateBitmapFromScan0(16, 16, 0, 0x26200A, 0, &bitmap);
    }
    if (st != 0)
        return 0;
    st = GdipCreateHICONFromBitmap(bitmap, psfi);
    GdipDisposeImage(bitmap);
    return st == 0 ? (void *)1 : 0;
}
