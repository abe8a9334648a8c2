/*
 * Carries a symbol item key and an unsigned count in readonly fields that only the constructor
 * sets.
 */
namespace Briralix.Polygon2d
{
    public class AddMagicItemSignal
    {
        public readonly GameEnums.SymbolItems SymbolKey;
        public readonly uint Count;

        public AddMagicItemSignal(GameEnums.SymbolItems symbolKey, uint count)
        {
            SymbolKey = symbolKey;
            Count = count;
        }
    }
}
