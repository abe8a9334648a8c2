using System.Text;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Fixed values shared by the game's code.
    /// </summary>
    public static class GameConstants
    {
        /// <summary>
        /// Appended to the ".old" copy of a save file, so the backup never has the same bytes as
        /// the current save.
        /// </summary>
        public static readonly byte[] AntiduplicateSignature = Encoding.ASCII.GetBytes("\nOLD");
    }
}
