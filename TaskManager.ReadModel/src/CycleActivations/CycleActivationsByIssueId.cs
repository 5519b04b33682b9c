/*
 * Specification that matches every cycle activation view belonging to one issue. It offers the
 * same test in two forms.
 */
using System.Linq.Expressions;
using CycleActivationsView = TaskManager.ReadModel.CycleActivations.CycleActivationsView;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.CycleActivations;

public class CycleActivationsByIssueId : IViewSpecification<CycleActivationsView>
{
    private readonly string _issueId;
    
    public CycleActivationsByIssueId(string issueId)
    {
        _issueId = issueId;
    }

    /// <summary>
    /// Expression-tree form, for queries the provider translates.
    /// </summary>
    public Expression<Func<CycleActivationsView, bool>> Expression
    {
        get
        {
            return x => x.IssueId == _issueId;
        }
    }

    /// <summary>
    /// Delegate form for filtering in memory. It must stay equal to Expression so both paths select
    /// the same rows.
    /// </summary>
    public Func<CycleActivationsView, bool> Filter
    {
        get
        {
            return x=> x.IssueId == _issueId;
        }
    }
}
