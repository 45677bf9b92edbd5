using System;
using BRILERO.CYREVOGraphics;


namespace BRILERO.CYREVOGraphics
{

    /// <summary>
    /// Status update for HandBrake Encode 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void EncodeCompletedStatus(object sender, HandbrakeEncodeCompletedEventArgs e);


    /// <summary>
    /// Progress update for HandBrake Encode 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void EncodeProgessStatus(object sender, HandbrakeEncodeProgressEventArgs e);


    /// <summary>
    /// Consumers start and stop one transcoder process and listen for its start, progress and
    /// completion.
    /// </summary>
    public interface IHandBrakeEncode
    {
        event EventHandler EncodeStarted;
        event EncodeCompletedStatus EncodeCompleted;
        event EncodeProgessStatus EncodeStatusChanged;

        bool IsEncoding { get; }
        void Start(string appPath, String commandLine);
        void Stop();
    }
}
