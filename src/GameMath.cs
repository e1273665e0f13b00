/*
 * Maps elapsed milliseconds to a sine wave between -1 and 1 that repeats every msecDur
 * milliseconds.
 */
using System;

namespace MayonakaMayoiga
{
    public class GameMath
    {
        public static double Oscillator(int msecDur, double msecElapsed)
        {
            return Math.Sin(2 * Math.PI * ((int)msecElapsed % msecDur) / msecDur);
        }
    }
}
