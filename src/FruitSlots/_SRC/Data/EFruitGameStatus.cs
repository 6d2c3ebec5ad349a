namespace FruitSlots._SRC.Data
{
    /// <summary>
    /// The round's stage, as the main FSM publishes it.
    /// </summary>
    public enum EFruitGameStatus
    {
        Unknown,
        Bet,
        PlayStart,
        PlayStop,
        Win,
    }
}
