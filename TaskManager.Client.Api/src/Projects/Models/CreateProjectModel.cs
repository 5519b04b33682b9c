/*
 * Describes a new project by optional project, issue and split-source ids, a title, and a
 * workgroup placement whose id and section are both optional.
 */
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Client.Api.Projects.Models;

public class CreateProjectModel
{
    public Id<Project>? Id { get; set; }
    public Id<Issue>? IssueId { get; set; }
    public Id<Project>? SplitFromProjectId { set; get; }
    public string Title { set; get; }
    public WorkgroupModel Workgroup { get; set; }

    /// <summary>
    /// This nested type is distinct from the WorkgroupModel in UpdateProjectModelV2 and
    /// UpdateProjectModelV3, although all three hold the same two optional ids.
    /// </summary>
    public class WorkgroupModel
    {
        public Id<Workgroup>? Id { get; set; }
        public Id<WorkgroupSection>? SectionId { get; set; }
    }
}
