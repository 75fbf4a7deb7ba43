/// <summary>
/// A seat's state in PlayerValue; PhoPlayerSync sends each as a byte, and 0 marks an empty slot.
/// </summary>
public enum EnumPlayType : byte
{
    Emply,
    Guest,
    Wait,
    Play,
    ShowCard,
    EndPlay,
    None
}

public enum EnumSeatType : byte
{
    None,
    Unseat,
    ToExit
}

public enum EnumConType : byte
{
    Connected,
    Disconnect
}
