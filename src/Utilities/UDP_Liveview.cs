using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zenmedex.objects_classes;

namespace Zenmedex.Utilities
{
    public class OnStepChangedArgs : EventArgs
    {
        public int currStep { get; set; }
    }

    // Streams the show being edited to the device over UDP: a frame of channel values (RawChVals, universe 1 then
    // universe 2) every 25 ms, either the selected step (step preview) or the show played with its fades and holds.
    public class UDP_Liveview
    {
        public const int Port = 5120;
        public const int FrameTime_ms = 25;   // one frame = one device tick (0.025 s)

        private enum Modes { Idle, StepPreview, Playback }

        public IPAddress IP_address { get; set; }
        public Show selectedShow { get; set; }
        public ShowStep SelectedStep { get; set; }

        public event EventHandler<OnStepChangedArgs> StepChanged;

        private UdpClient udp;
        private Thread frameThread;
        private volatile bool running = false;
        private volatile Modes mode = Modes.Idle;
        private SynchronizationContext stepChangedContext;
        private int playStep;
        private int playTick;

        public void start()
        {
            udp = new UdpClient();
            udp.Connect(IP_address, Port);
            running = true;
            frameThread = new Thread(FrameLoop) { IsBackground = true };
            frameThread.Start();
        }

        public void stop()
        {
            mode = Modes.Idle;
            running = false;
            if (frameThread != null)
                frameThread.Join();
            frameThread = null;
            if (udp != null)
                udp.Close();
            udp = null;
        }

        public void StartStepPreview()
        {
            mode = Modes.StepPreview;
        }

        public void StopStepPreview()
        {
            if (mode == Modes.StepPreview)
                mode = Modes.Idle;
        }

        public void StartPlayback()
        {
            stepChangedContext = SynchronizationContext.Current;
            playStep = 0;
            playTick = 0;
            mode = Modes.Playback;
        }

        public void StopPlayback()
        {
            if (mode == Modes.Playback)
                mode = Modes.Idle;
        }

        // Channel values (1024 bytes, RawChVals layout) of `show` at frame `tick` (0-based) of step `stepIdx`: while
        // tick < the step's RawFadeTime they fade linearly from the previous step's RawChVals (the last step's, for
        // step 0) to the step's own; afterwards (the hold) they are the step's own.
        public static byte[] PlaybackFrame(Show show, int stepIdx, int tick)
        {
            ShowStep step = show.showSteps[stepIdx];
            if (tick >= step.RawFadeTime)
                return (byte[])step.RawChVals.Clone();

            byte[] from = show.showSteps[(stepIdx + show.showSteps.Count - 1) % show.showSteps.Count].RawChVals;
            byte[] frame = new byte[step.RawChVals.Length];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (byte)(from[i] + (step.RawChVals[i] - from[i]) * tick / step.RawFadeTime);
            return frame;
        }

        // Moves a playback position one frame on: a step lasts RawFadeTime + RawWaitTime frames (at least 1); past its
        // end the position moves to tick 0 of the next step, wrapping to step 0 after the last. True when a new step begins.
        public static bool NextFrame(Show show, ref int stepIdx, ref int tick)
        {
            ShowStep step = show.showSteps[stepIdx];
            tick++;
            if (tick < Math.Max(1, step.RawFadeTime + step.RawWaitTime))
                return false;
            tick = 0;
            stepIdx = (stepIdx + 1) % show.showSteps.Count;
            return true;
        }

        private void FrameLoop()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long nextFrame = 0;
            while (running)
            {
                SendFrame();
                nextFrame += FrameTime_ms;
                long wait = nextFrame - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
        }

        private void SendFrame()
        {
            byte[] frame = null;
            if (mode == Modes.StepPreview && SelectedStep != null)
            {
                frame = SelectedStep.RawChVals;
            }
            else if (mode == Modes.Playback)
            {
                Show show = selectedShow;
                if (show == null || show.showSteps == null || show.showSteps.Count == 0)   // no step yet, or the show deleted
                    return;
                if (playStep >= show.showSteps.Count)            // steps deleted while playing
                {
                    playStep = 0;
                    playTick = 0;
                }
                if (playTick == 0)
                    RaiseStepChanged(playStep);
                try
                {
                    frame = PlaybackFrame(show, playStep, playTick);
                    NextFrame(show, ref playStep, ref playTick);
                }
                catch (Exception e) when (e is ArgumentOutOfRangeException || e is DivideByZeroException || e is NullReferenceException)
                {
                    return;   // steps deleted on the UI thread after the check: the next frame checks again
                }
            }
            if (frame == null)
                return;
            try
            {
                udp.Send(frame, frame.Length);
            }
            catch (SocketException)
            {
                // device not reachable: this frame is lost, the next one follows
            }
        }

        private void RaiseStepChanged(int step)
        {
            OnStepChangedArgs args = new OnStepChangedArgs { currStep = step };
            if (stepChangedContext != null)
                stepChangedContext.Post(_ => StepChanged?.Invoke(this, args), null);
            else
                StepChanged?.Invoke(this, args);
        }
    }
}
