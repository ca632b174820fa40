/*
 * Holds three integer band levels, bass, mid and treble, set together through the constructor and
 * changeable afterwards without range checks.
 */
namespace MineDor.ViewModels
{
    public class Equalizer
    {
        public int Bass { get; set; }
        public int Mid { get; set; }
        public int Treble { get; set; }

        public Equalizer(int bass, int mid, int treble)
        {
            Bass = bass;
            Mid = mid;
            Treble = treble;
        }
    }
}
