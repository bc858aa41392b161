namespace RensaTro.Const
{
    /// <summary>
    /// Window messages the main window handles.
    /// </summary>
    public static class GlobalConst
    {
        public const int WM_COPYDATA = 0x004A;
    }
}
