/*
 * Matches views whose ViewId equals the given id's Value. It holds the same test both as an
 * expression tree for query providers and as a delegate for filtering objects in memory.
 */
using System;
using System.Linq.Expressions;

namespace TaskManager.Common.ReadModel
{
    public class ViewByIdSpecification<TView> : IViewByIdSpecification<TView>
        where TView : class, IView
    {
        public ViewId ViewId { get; }

        public ViewByIdSpecification(ViewId viewId)
        {
            ViewId = viewId;
            this.Expression = v => v.ViewId == viewId.Value;
            this.Filter = v => v.ViewId == viewId.Value;
        }

        public Expression<Func<TView, bool>> Expression { get; }
        public Func<TView, bool> Filter { get; }
    }
}
