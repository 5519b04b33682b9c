/*
 * Base for specifications that look up a view by its entity's id. The constructor derives ViewId
 * from the entity id's Value, which must be non-empty, and subclasses supply the Expression.
 */
using System;
using System.Linq.Expressions;

namespace TaskManager.Common.ReadModel
{
    public abstract class EntityIdAsViewIdSpecification<TEntity, TView> : IViewByIdSpecification<TView> where TView : IView
    {
        protected readonly Id<TEntity> _entityId;

        protected EntityIdAsViewIdSpecification(Id<TEntity> entityId)
        {
            this._entityId = entityId;
            ViewId = TaskManager.Common.ReadModel.ViewId.FromEntityId<TEntity>(entityId);
        }

        public abstract Expression<Func<TView, bool>> Expression { get; }

        public ViewId ViewId { get; }
    }
}
