/*
 * Builds sampled values for one sine, square or triangle wave and can also evaluate the same shape
 * at any time for display. The full constructor stores min and max as percentages divided by 100
 * and picks a math mode from a string. Make dispatches on WaveType to a generator that fills
 * Raw_Vals with round(length / sampleTime) samples, and DMX_Vals then reads one sample as a 0 to
 * 255 byte. The waveformPoint methods work from time alone and never read Raw_Vals. Make or
 * MakeBaseWaveform must run before DMX_Vals is called.
 */
using System;
using System.Windows.Media;

namespace Zenmedex.WND_FunctionGen
{
    class Waveform
    {
        //Wave properties from UI
        double sampleTime_s;
        double period_s;
        /// <summary>
        /// Number of periods drawn. Samples whose time is at or past NumWaves * period_s keep the
        /// min fill.
        /// </summary>
        double NumWaves;
        double amp = 1;
        double length_s;
        double min;
        double max;
        /// <summary>
        /// Shifts the wave's start in time. The generators convert it to whole sample steps.
        /// </summary>
        double offset_x_s;

        /// <summary>
        /// One entry per sampleTime_s. Values are fractions, where 1 maps to 255 in DMX_Vals.
        /// </summary>
        public double[] Raw_Vals;
        string WaveType;

        public Color colour = Color.FromRgb(255, 255, 255);

        private bool enabled;
        private int channel;
        private int controlType;

        public Waveform()
        {

        }

        /// <summary>
        /// For example, min 20 and max 80 become 0.2 and 0.8, giving amp 0.6. A math string
        /// matching none of the four checks leaves mathFunc at Add. An unknown waveType makes Make
        /// do nothing and makes waveformPoint return 0.
        /// </summary>
        public Waveform(bool enabled, string waveType, double min, double max, double sampleTime_s, double numWaves, double period_s, double offset_x_s, double length_s, int channel, Color colour, int controlType, string math)
        {
            this.enabled = enabled;
            WaveType = waveType;
            this.min = min / 100;
            this.max = max / 100;
            amp = this.max - this.min;
            this.sampleTime_s = sampleTime_s;
            NumWaves = numWaves;
            this.period_s = period_s;
            this.offset_x_s = offset_x_s;
            this.length_s = length_s;

            this.channel = channel;

            this.colour = colour;
            this.controlType = controlType;

            if (math == "ADD") this.mathFunc = mathFunction.Add;
            if(math == "SUB") this.mathFunc = mathFunction.Sub;
            if (math == "MULTI") this.mathFunc = mathFunction.Multiply;
            if (math == "GREATER") this.mathFunc = mathFunction.Greater;
        }

        /// <summary>
        /// Sets only timing. WaveType stays null, so Make leaves Raw_Vals untouched;
        /// MakeBaseWaveform is the builder that fits this case.
        /// </summary>
        public Waveform(double sampleTime_s, double length_s)
        {
            this.sampleTime_s = sampleTime_s;
            this.length_s = length_s;

        }

        public bool waveEnable
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        public int ControlType
        {
            get
            {
                return this.controlType;
            }
            set
            {
                this.controlType = value;
            }
        }

        public int Channel
        {
            get
            {
                return channel;
            }
            set
            {
                channel = value;
            }
        }
        public double SampleTime { get { return sampleTime_s; } set { sampleTime_s = value; } }
        public double ShowLength { get { return length_s; } set { length_s = value; } }

        public enum mathFunction
        {
            Add,
            Sub,
            Multiply,
            Greater
        }
        mathFunction mathFunc = mathFunction.Add;

        /// <summary>
        /// Combines two sample values by the chosen mode. Greater returns the larger value. The
        /// final return is reached only if mathFunc holds a value outside the four named cases.
        /// </summary>
        public double performMath(double d1, double d2)
        {
            {
                switch (mathFunc)
                {
                    case mathFunction.Add: return d1 + d2;
                    case mathFunction.Sub: return d1 - d2;
                    case mathFunction.Multiply: return d1 * d2;
                    case mathFunction.Greater: if (d1 > d2)
                            return d1;
                        else
                            return d2;
                }
            }
            return d1 + d2;
        }

        public void MakeBaseWaveform()
        {
            // For example, length 10 s and sample time 0.025 s give 400 samples.
            int Width = (int)Math.Round(length_s / sampleTime_s);

            Raw_Vals = new double[Width];
            for (int i = 0; i < Raw_Vals.Length; i++)
            {
                Raw_Vals[i] = 0;
            }
        }

        /// <summary>
        /// The checks are case-sensitive. A type matching none of them leaves Raw_Vals as it was,
        /// which is null if no array was ever built.
        /// </summary>
        public void Make()
        {
            if (WaveType == "sine")
            {
                MakeSineWave();
            }

            if (WaveType == "square")
            {
                MakeSquareWave();
            }

            if (WaveType == "triangle")
            {
                MakeTriangleWave();
            }
        }


        /// <summary>
        /// Scales and truncates, so 0.5 becomes 127. Out-of-range values are clamped to 0 and 255.
        /// i must be a valid index into Raw_Vals.
        /// </summary>
        public byte DMX_Vals(int i)
        {
            int val = (int)(Raw_Vals[i] * 255);

            if (val < 0)
            {
                val = 0;
            }
            if (val > 255)
            {
                val = 255;
            }
            return (byte)(val);
        }

        #region Make Waveforms
        private void MakeSineWave()
        {
            double freq = 1 / period_s;
            // Half the range. The -π/2 phase puts t = 0 at the trough (val = min) and half a
            // period at the peak, amp + amp + min = max.
            double amp = (max - min) / 2;

            int Width = (int)Math.Round(length_s / sampleTime_s);
            // For example, a 0.1 s offset at 0.025 s steps is 4 steps, so sample i lands at index
            // i + 4.
            int offset_x_steps = (int)Math.Round(offset_x_s / sampleTime_s);
            Raw_Vals = new double[Width];

            for (int i = 0; i < Raw_Vals.Length; i++)
            {
                Raw_Vals[i] = min;
            }

            // The loop runs Width + |offset| times so that shifted samples can still reach every
            // index. Targets outside 0 to Width - 1 are skipped, whichever sign the offset has.
            for (int i = 0; i < Width + Math.Abs(offset_x_steps); i++)
            {
                if ((i + offset_x_steps >= 0) && (i + offset_x_steps < Width))
                {
                    // Time is measured from the wave's own start, before the shift is applied.
                    if ((i * sampleTime_s) < NumWaves * period_s)
                    {
                        double val = amp + (amp * (Math.Sin((2 * Math.PI * freq * (i * sampleTime_s)) - (Math.PI / 2)))) + min;

                        // Clamps to the 0 to 1 range that DMX_Vals scales.
                        if (val < 0) { val = 0; }
                        if (val > 1) { val = 1; }

                        Raw_Vals[i + offset_x_steps] = val;
                    }
                }


            }

        }

        private void MakeSquareWave()
        {
            double val = 0;

            int Width = (int)Math.Round(length_s / sampleTime_s);

            Raw_Vals = new double[Width];

            int offset_x_steps = (int)Math.Round(offset_x_s / sampleTime_s);

            for (int i = 0; i < Raw_Vals.Length; i++)
            {
                Raw_Vals[i] = min;
            }

            for (int i = 0; i < Width + Math.Abs(offset_x_steps); i++)
            {
                if ((i + offset_x_steps >= 0) && (i + offset_x_steps < Width))
                {
                    if ((i * sampleTime_s) < NumWaves * period_s)
                    {
                        // Uses the end time of sample i, rounded to 3 decimals so that float drift
                        // doesn't move the edges. With period 1 and step 0.25 the remainders are
                        // 0.25, 0.5, 0.75 and 0, giving max, max, min, min, so the high half comes
                        // first.
                        double remainder = Math.Round(((i * sampleTime_s) + sampleTime_s) % period_s, 3);

                        if (remainder <= 0.5 * period_s)
                        {
                            val = max;
                        }

                        if (remainder > 0.5 * period_s)
                        {
                            val = min;
                        }
                        if (remainder == 0)
                        {
                            val = min;
                        }

                        Raw_Vals[i + offset_x_steps] = val;
                    }
                }
            }
        }


        private void MakeTriangleWave()
        {
            double val = 0;

            // The full range max - min, which scales the 0 to 1 unit triangle.
            double midPoint = (max - min);

            int Width = (int)Math.Round(length_s / sampleTime_s);

            Raw_Vals = new double[Width];

            int  offset_x_steps = (int)Math.Round(offset_x_s / sampleTime_s);

            for (int i = 0; i < Raw_Vals.Length; i++)
            {
                Raw_Vals[i] = min;
            }

            for (int i = 0; i < Width + Math.Abs(offset_x_steps); i++)
            {
                if((i + offset_x_steps >= 0) && (i + offset_x_steps < Width))
                {
                    if ((i * sampleTime_s) < NumWaves * period_s)
                    {
                        // Like the square wave, this samples at the end of step i.
                        val = midPoint * triangleWave(((i)+1) * sampleTime_s, period_s) + min;

                        Raw_Vals[i + offset_x_steps] = val;
                    }
                }


            }
        }

        /// <summary>
        /// A unit triangle that rises from 0 to 1 and falls back to 0 over one period, with slope 2
        /// / period. With period 1: t 0.25 gives 0.5, t 0.5 gives 1 - (1 - 1) = 1, and t 0.75 gives
        /// 1 - (1.5 - 1) = 0.5.
        /// </summary>
        private double triangleWave(double t, double period)
        {

            double t2 = (t) % period;

            double waveForm = 0;

            double slope = 1 / (period/2);

            
            if (t2 < 0.5 * period)
            {
                waveForm = (slope * t2);
            }
            else
            {
                waveForm = 1 - ((slope * t2) - 1);
            }

            return waveForm;


        }

        #endregion

        #region Convert for display
        /// <summary>
        /// A zero period returns min before the slope and modulo are computed. The time window
        /// includes both of its ends, and the range check keeps t - offset_x_s at zero or above.
        /// </summary>
        private double triangleWavePoint(double t)
        {
            if (period_s == 0)
            {
                return min;
            }
            else if ((t >= offset_x_s) && (t <= offset_x_s + (period_s * NumWaves)))
            {
                return ((amp * triangleWave(t - offset_x_s, period_s)) + min);
            }

            return min;
        }

        /// <summary>
        /// Inside the window, the first half of each period, including its midpoint, is max, and
        /// exact period boundaries are min. A zero period returns max, and the window then contains
        /// only t equal to offset_x_s.
        /// </summary>
        private double squareWavepoint(double t)
        {
            if ((t >= offset_x_s) && (t <= offset_x_s + (period_s * NumWaves)))
            {
                if (period_s == 0)
                {
                    return max;
                }

                double remainder = (t - offset_x_s) % period_s;

                if (remainder == 0)
                {
                    return min;
                }
                else if (remainder <= period_s / 2)
                {
                    return max;
                }

                return min;
            }

            return min;
        }

        private double sineWavePoint(double t)
        {
            if ((t >= offset_x_s) && (t <= offset_x_s + (period_s * NumWaves)))
            {
                double val = 0;

                if (period_s == 0)
                {
                    val = min;
                }
                else
                {
                    // amp is the full range here, so (amp * sin + amp) / 2 runs from 0 to amp. For
                    // example, t - offset equal to half a period gives sin(π/2) = 1 and returns
                    // max.
                    val = (amp * (Math.Sin((2 * Math.PI * ((t - offset_x_s) / period_s)) - (Math.PI / 2))) + amp) / 2 + min;
                }

                if (val < min) { val = min; }
                if (val > max) { val = max; }

                return val;
            }

            return min;
        }

        /// <summary>
        /// An unrecognised type returns 0 rather than min.
        /// </summary>
        public double waveformPoint(double t)
        {
            if (WaveType == "sine")
            {
                return sineWavePoint(t);
            }

            if (WaveType == "square")
            {
                return squareWavepoint(t);
            }

            if (WaveType == "triangle")
            {
                return triangleWavePoint(t);
            }

            return 0;

        }

        /// <summary>
        /// Uses the same rounding as the generators' Width, so it matches the length of Raw_Vals
        /// built from the current timing.
        /// </summary>
        public int numSteps()
        {
            return (int)(Math.Round(length_s / sampleTime_s));

        }


        #endregion
    }
}
