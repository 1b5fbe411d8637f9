/*
 * Declares contracts for the current project, a record of user actions and the list of imported
 * media files.
 */
using System.Collections.Generic;
using MovieMaker.Models;

namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IProjectManager
    {
        ProjectModel CurrentProject { get; }
    }

    /// <summary>
    /// Records what the user did.
    /// </summary>
    public interface IUserOperateData
    {
        void GeneralOperate(string operate, string detail, bool isError);
    }

    public interface IFileOpration
    {
        List<MaterialModel> materialList { get; }
        void ReadFilesInfo(List<string> files);
    }
}
