/*
 * Signal carrying the audio clip key to play, fixed at construction.
 */
namespace Briralix.Polygon2d
{
    public class PlayClickAudioClipSignal
    {
        public readonly string AudioClipKey;
        
        public PlayClickAudioClipSignal(string audioClipKey)
        {
            AudioClipKey = audioClipKey;
        }
    }
}
