/*
 * Holds one progress report for EncodeStatusChanged: percent done, current and average frame
 * rates, estimated time left, and task number out of task count.
 */
using System;
using System.Threading.Tasks;

namespace BRILERO.CYREVOGraphics
{
    public class HandbrakeEncodeProgressEventArgs : EventArgs
    {

        public float PercentComplete {get;set;}
        public float CurrentFrameRate { get; set; }
        public float AverageFrameRate { get; set; }
        public TimeSpan EstimatedTimeLeft { get; set; }
        public int Task { get; set; }
        public int TaskCount { get; set; }
    }
}
