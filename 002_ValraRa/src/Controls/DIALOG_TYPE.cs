namespace ValraRa.Controls
{
    /// <summary>
    /// Dialog shows only a Close button for INFO; every other type shows Yes and No.
    /// </summary>
    public enum DIALOG_TYPE { INFO, OKONLY, YESNO, YES_NO = YESNO, FULL }
}
