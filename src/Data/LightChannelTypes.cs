namespace BudsBondingViewer.Data
{
    /// <summary> 조명 채널 수 </summary>
    public enum LightChannelTypes
    {
        Ch1 = 1,
        Ch4 = 4,
        Ch8 = 8,
        Ch16 = 16,
    }
}
