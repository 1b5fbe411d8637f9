using System;
using System.Collections.Generic;
using MovieMaker.Models.JsonModels;

namespace MovieMaker.Models.Interfaces
{
    /// <summary>
    /// Receives the result of the Split / Trim dialog.
    /// </summary>
    public interface ISplitTrimable
    {
        /// <summary>
        /// One entry per segment: source In, source Out, thumbnail path, input file.
        /// </summary>
        List<Tuple<int, int, string, string>> VideoSliceSource { get; set; }
        AddClipContent VideoTrim { get; set; }
    }
}
