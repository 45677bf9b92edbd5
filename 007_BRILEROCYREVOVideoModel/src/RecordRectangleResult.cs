/*
 * Event data for the recording-rectangle workflow. It carries a ResultType naming the outcome,
 * from measurement or completion to abort, failure, or showing and hiding the record marker. It
 * also carries a settable Rectangle, which the constructor leaves at its default empty value.
 */
using System;
using System.Drawing;
using BRILERO.CYREVOUtilities;
using BRILERO.CYREVOGraphics;

namespace BRILERO.CYREVOVideoModel
{
    public class RecordRectangleResult:EventArgs
    {
        public RecordRectangleResult(ResultType result)
        {
            this.Result = result;
        }

        public ResultType Result
        {
            get;
            set;
        }

        public Rectangle RecordRectangle
        {
            get;
            set;
        }


        public enum ResultType
        {
            Measured = 0,
            Completed = 1,
            Aborted = 2,
            Failed = 3,
            HideRecordMarker = 4,
            ShowRecordMarker = 5

        }
    }

}
