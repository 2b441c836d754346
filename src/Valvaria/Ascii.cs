namespace Valvaria
{
    /// <summary>
    /// ASCII codes used when reading signal frames
    /// </summary>
    public enum Ascii : byte
    {
        Zero = (byte)'0',
    }
}
