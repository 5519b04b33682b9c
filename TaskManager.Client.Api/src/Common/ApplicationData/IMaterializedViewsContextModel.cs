/*
 * Exposes the Entity Framework Core metadata model describing the materialized-view entities.
 */
using Microsoft.EntityFrameworkCore.Metadata;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public interface IMaterializedViewsContextModel
    {
        IModel GetEntitiesModel();
    }
}
