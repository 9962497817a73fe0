namespace WpfApp1
{
    // Callback types that the windows hand to one another and to their process readers.
    public delegate void DelReadStdOutputGen(string result);
    public delegate void DelReadErrOutputGen(string result);
    public delegate void DelStdmapTools(string result);
    public delegate void CloseSetDel();
    public delegate void UpdateToolTypeDel(string toolType);
    public delegate void useColorDel(int colorIndex);
    public delegate void AddRichImgDel(string imgPath, int width, int height);
    public delegate void DelRushDirLs(string path, bool isSel);
}
