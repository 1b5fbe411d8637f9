/*
 * ProjectManager holds one ProjectModel created with it. UserOperateData turns each recorded
 * action into one log line, at ERROR when isError is set and INFO otherwise.
 */
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;

namespace MovieMaker.Infrastructure
{
    public class ProjectManager : IProjectManager
    {
        public ProjectModel CurrentProject { get; } = new ProjectModel();
    }

    /// <summary>
    /// Writes what the user did to the log.
    /// </summary>
    public class UserOperateData : IUserOperateData
    {
        private readonly ILog m_logger;

        public UserOperateData(ILog logger)
        {
            m_logger = logger;
        }

        public void GeneralOperate(string operate, string detail, bool isError)
        {
            // operate and detail are joined by a space, and no exception is passed.
            m_logger.Log(isError ? LogType.ERROR : LogType.INFO, operate + " " + detail, null);
        }
    }
}
