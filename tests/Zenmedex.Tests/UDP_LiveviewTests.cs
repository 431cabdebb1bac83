/*
 * Runs the live view's UDP sender against a loopback socket bound to its port, and checks what
 * arrives. Step preview sends the selected step's channel bytes and follows a change of selection.
 * Playback raises StepChanged in step order and wraps back to step 0, and it keeps going after the
 * show's step list is set to null or loses its last step mid-run. The static frame builder blends
 * values linearly across a fade. Tests that collect events clear the synchronization context so
 * handlers run on the frame thread, and every test stops the sender before its socket is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;

namespace Zenmedex.Tests
{
    public class UDP_LiveviewTests
    {
        /// <summary>
        /// Puts a value in the first channel of universe 1 and its complement in the first channel
        /// of universe 2. Each frame then shows which step it came from in both universes. The fade
        /// and hold are given in seconds.
        /// </summary>
        private static ShowStep Step(int idx, byte value, double fadeSec, double holdSec)
        {
            ShowStep step = new ShowStep(2, idx);
            step.RawChVals[0] = value;
            step.RawChVals[512] = (byte)(255 - value);   // universe 2
            step.setFade(fadeSec);
            step.setWait(holdSec);
            return step;
        }

        [Fact]
        public void StepPreview_SendsTheSelectedStep_AndFollowsSelectedStep()
        {
            ShowStep first = Step(0, 10, 0, 1);
            ShowStep second = Step(1, 200, 0, 1);
            // The socket listens on loopback at the sender's port, so each frame sent to
            // IP_address arrives here.
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_Liveview.Port)))
            {
                // With a 5 s timeout, Receive throws instead of hanging if no frame comes.
                device.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                UDP_Liveview live = new UDP_Liveview { IP_address = IPAddress.Loopback, SelectedStep = first };
                live.start();
                live.StartStepPreview();
                try
                {
                    // The whole datagram must equal the step's RawChVals, byte for byte.
                    Assert.Equal(first.RawChVals, device.Receive(ref from));

                    live.SelectedStep = second;
                    Stopwatch waited = Stopwatch.StartNew();
                    byte[] frame;
                    do
                        frame = device.Receive(ref from);   // frames already on their way may still hold the first step
                    while (frame[0] != 200 && waited.ElapsedMilliseconds < 5000);
                    Assert.Equal(second.RawChVals, frame);
                }
                finally
                {
                    live.stop();
                }
            }
        }

        [Fact]
        public void Playback_RaisesStepChanged_0_1_2_InOrder()
        {
            Show show = new Show();
            for (int i = 0; i < 3; i++)
                show.showSteps.Add(Step(i, (byte)(50 * i), 0.025, 0.05));

            List<int> steps = new List<int>();
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_Liveview.Port)))
            {
                SynchronizationContext.SetSynchronizationContext(null);   // events come straight from the frame thread
                UDP_Liveview live = new UDP_Liveview { IP_address = IPAddress.Loopback, selectedShow = show };
                // The handler runs on the frame thread while the test thread polls the list, so
                // both sides lock it.
                live.StepChanged += (sender, e) => { lock (steps) steps.Add(e.currStep); };
                live.start();
                live.StartPlayback();
                Stopwatch waited = Stopwatch.StartNew();
                // The test polls for up to 10 s until four events have arrived: one full pass and
                // the first step after the wrap.
                while (waited.ElapsedMilliseconds < 10000)
                {
                    lock (steps)
                        if (steps.Count >= 4)
                            break;
                    Thread.Sleep(20);
                }
                live.stop();
            }
            // The fourth event being 0 shows that playback wraps after the last step instead of
            // stopping.
            Assert.Equal(new[] { 0, 1, 2, 0 }, steps.GetRange(0, 4));
        }

        // ShowsCreation.mi_DelShow_Click while the live view plays the show
        [Fact]
        public void Playback_ShowStepsSetToNull_SendsNothing_ThenGoesOn()
        {
            Show show = new Show();
            show.showSteps.Add(Step(0, 77, 0, 1));
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_Liveview.Port)))
            {
                device.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                UDP_Liveview live = new UDP_Liveview { IP_address = IPAddress.Loopback, selectedShow = show };
                live.start();
                live.StartPlayback();
                try
                {
                    // The first frame must carry step 0's value of 77 before the list is removed.
                    Assert.Equal(77, device.Receive(ref from)[0]);
                    show.showSteps = null;
                    Thread.Sleep(100);
                    // After draining the frames queued before the change, the socket must stay
                    // silent for 200 ms while the list is null.
                    while (device.Available > 0)   // frames sent before
                        device.Receive(ref from);
                    Thread.Sleep(200);
                    Assert.Equal(0, device.Available);

                    // Assigning a new list must resume sending without calling start or
                    // StartPlayback again.
                    show.showSteps = new System.Collections.ObjectModel.ObservableCollection<ShowStep> { Step(0, 99, 0, 1) };
                    Assert.Equal(99, device.Receive(ref from)[0]);   // the frame thread lives on
                }
                finally
                {
                    live.stop();
                }
            }
        }

        // ShowsCreation.mi_delStep_Click on the UI thread just as the frame thread begins the last step
        [Fact]
        public void Playback_LastStepDeletedAsItBegins_GoesOnFromStep0()
        {
            Show show = new Show();
            for (int i = 0; i < 3; i++)
                show.showSteps.Add(Step(i, (byte)(50 * i), 0, 0.025));

            List<int> steps = new List<int>();
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_Liveview.Port)))
            {
                SynchronizationContext.SetSynchronizationContext(null);   // the handler runs between the frame thread's check and its read
                UDP_Liveview live = new UDP_Liveview { IP_address = IPAddress.Loopback, selectedShow = show };
                live.StepChanged += (sender, e) =>
                {
                    lock (steps)
                    {
                        steps.Add(e.currStep);
                        // The last step is removed from inside its own StepChanged event, leaving
                        // only steps 0 and 1 in the list.
                        if (e.currStep == 2)
                            show.showSteps.RemoveAt(2);
                    }
                };
                live.start();
                live.StartPlayback();
                Stopwatch waited = Stopwatch.StartNew();
                while (waited.ElapsedMilliseconds < 10000)
                {
                    lock (steps)
                        if (steps.Count >= 5)
                            break;
                    Thread.Sleep(20);
                }
                live.stop();
            }
            // After the removal, playback must carry on with 0 and then 1 instead of failing on
            // the missing index 2.
            Assert.Equal(new[] { 0, 1, 2, 0, 1 }, steps.GetRange(0, 5));
        }

        [Fact]
        public void HalfWayThroughAFade_ValuesLieHalfWayBetweenTheSteps()
        {
            Show show = new Show();
            show.showSteps.Add(Step(0, 40, 1, 1));
            show.showSteps.Add(Step(1, 140, 1, 1));   // fade 1 s = 40 ticks

            // The call asks for step 1 at tick 20 of its 40-tick fade, which is the halfway point.
            byte[] frame = UDP_Liveview.PlaybackFrame(show, 1, 20);

            // 40 + (140 − 40) × 20 / 40 = 90.
            Assert.Equal(90, frame[0]);               // 40 -> 140
            // In universe 2 the values run from 255 − 40 = 215 to 255 − 140 = 115, and halfway is
            // 165.
            Assert.Equal(165, frame[512]);            // 215 -> 115
            Assert.Equal(140, UDP_Liveview.PlaybackFrame(show, 1, 40)[0]);   // the hold: the step's own
            // Step 0 fades from step 1's 140 down to its own 40, so halfway is again 90.
            Assert.Equal(90, UDP_Liveview.PlaybackFrame(show, 0, 20)[0]);    // step 0 fades from the last step
        }
    }
}
