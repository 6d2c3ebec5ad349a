/*
 * Names thirteen symbols; their order fixes each value, Cherry being zero.
 */
namespace FruitSlots._SRC.Data
{
    public enum EFruitsType
    {
        Cherry,
        Orange,
        Banana,
        Bell,
        Watermelon,
        Grapes,
        Triple,
        Bar,
        Seven,
        Lemon,
        Plum,
        Pineapple,
        Double,
    }
}
