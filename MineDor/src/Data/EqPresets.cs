/*
 * Holds fixed six-band parametric EQ presets keyed by preset number 0 to 5, each band giving
 * centre frequency Fc, Gain and Q, with Index matching its position in the list. All presets use
 * the same six frequencies (50, 150, 400, 1000, 3500 and 8000), so only gains and Q differ. Six
 * bands fit the ParametricEq command's 48 data bytes at 8 bytes per band.
 */
using System.Collections.Generic;

using MineDor.Models;

namespace MineDor.Data;

/// <summary>
/// Static table with no logic; the data is built once, when the class is first used.
/// </summary>
public static class EqPresets
{
    /// <summary>
    /// The indexer throws KeyNotFoundException for any key outside 0 to 5, such as -1, so
    /// TryGetValue suits unchecked indexes. readonly fixes only the reference: the dictionary and
    /// its lists stay shared and changeable by every reader. Preset 0 sets every gain to 0.0 and is
    /// flat. Preset 2 lifts 50 Hz by 3.0, 150 Hz by 2.0 and 400 Hz by 1.0, and leaves the other
    /// bands at 0.0. Preset 3 alone uses Q 1.0 on every band.
    /// </summary>
    public static readonly Dictionary<int, List<EQBand>> Presets = new()
    {
        [0] = [
                new EQBand { Index = 0, Fc = 50, Gain = 0.0f, Q = 3.5f },
                new EQBand { Index = 1, Fc = 150, Gain = 0.0f, Q = 4.0f },
                new EQBand { Index = 2, Fc = 400, Gain = 0.0f, Q = 4.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 0.0f, Q = 3.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = 0.0f, Q = 3.5f },
                new EQBand { Index = 5, Fc = 8000, Gain = 0.0f, Q = 4.0f }
              ],
        [1] = [
                new EQBand { Index = 0, Fc = 50, Gain = -2.0f, Q = 3.5f },
                new EQBand { Index = 1, Fc = 150, Gain = -3.0f, Q = 4.0f },
                new EQBand { Index = 2, Fc = 400, Gain = 2.0f, Q = 4.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 2.0f, Q = 3.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = 1.0f, Q = 3.5f },
                new EQBand { Index = 5, Fc = 8000, Gain = 0.0f, Q = 4.0f }
              ],
        [2] = [
                new EQBand { Index = 0, Fc = 50, Gain = 3.0f, Q = 3.5f },
                new EQBand { Index = 1, Fc = 150, Gain = 2.0f, Q = 4.0f },
                new EQBand { Index = 2, Fc = 400, Gain = 1.0f, Q = 4.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 0.0f, Q = 3.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = 0.0f, Q = 3.5f },
                new EQBand { Index = 5, Fc = 8000, Gain = 0.0f, Q = 4.0f }
              ],
        [3] = [
                new EQBand { Index = 0, Fc = 50, Gain = 0.0f, Q = 1.0f },
                new EQBand { Index = 1, Fc = 150, Gain = 0.0f, Q = 1.0f },
                new EQBand { Index = 2, Fc = 400, Gain = 0.0f, Q = 1.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 1.0f, Q = 1.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = 2.0f, Q = 1.0f },
                new EQBand { Index = 5, Fc = 8000, Gain = 3.0f, Q = 1.0f }
              ],
        [4] = [
                new EQBand { Index = 0, Fc = 50, Gain = 3.0f, Q = 3.5f },
                new EQBand { Index = 1, Fc = 150, Gain = 2.0f, Q = 4.0f },
                new EQBand { Index = 2, Fc = 400, Gain = 3.0f, Q = 4.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 1.0f, Q = 3.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = -2.0f, Q = 3.5f },
                new EQBand { Index = 5, Fc = 8000, Gain = 4.0f, Q = 4.0f }
              ],
        [5] = [
                new EQBand { Index = 0, Fc = 50, Gain = 4.0f, Q = 3.5f },
                new EQBand { Index = 1, Fc = 150, Gain = 4.0f, Q = 4.0f },
                new EQBand { Index = 2, Fc = 400, Gain = -2.0f, Q = 4.0f },
                new EQBand { Index = 3, Fc = 1000, Gain = 3.0f, Q = 3.0f },
                new EQBand { Index = 4, Fc = 3500, Gain = 3.0f, Q = 3.5f },
                new EQBand { Index = 5, Fc = 8000, Gain = 2.0f, Q = 4.0f }
              ]
    };
}
