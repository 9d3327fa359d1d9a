// Stand-in for the audio toolkit's AudioItem (outside code, not rebuilt): one named sound entry; holds
// the index of its last chosen variation.
public class AudioItem
{
    public int _lastChosen = -1;
}
