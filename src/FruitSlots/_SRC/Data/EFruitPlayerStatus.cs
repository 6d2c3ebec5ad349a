namespace FruitSlots._SRC.Data
{
    /// <summary>
    /// What a seat is doing.
    /// </summary>
    public enum EFruitPlayerStatus
    {
        Unknown,
        Bet,
        Wait,
        Play,
        Win,
        Lose,
    }
}
