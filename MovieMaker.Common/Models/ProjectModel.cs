using System.Collections.Generic;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Models
{
    public class ProjectModel
    {
        public List<OperationLogModel> _OperationLogs { get; set; } = new List<OperationLogModel>();
    }

    public class OperationLogModel
    {
        public List<TransitionModel> _transitions { get; set; } = new List<TransitionModel>();
    }

    /// <summary>
    /// A transition from clip A into clip B; Duration is in seconds.
    /// </summary>
    public class TransitionModel
    {
        public string ClipAID { get; set; }
        public string ClipBID { get; set; }
        public TransitionType TransitionType { get; set; }
        public double Duration { get; set; }
    }
}
