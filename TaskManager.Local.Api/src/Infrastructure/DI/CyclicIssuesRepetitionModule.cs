/*
 * Registers the service that repeats cyclic issues and the worker that drives it. The worker is a
 * root singleton and gets a new service instance on each resolve.
 */
using Autofac;
using TaskManager.Infrastructure.Cycles;
using TaskManager.Local.Api.Infrastructure.DataAccess;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class CyclicIssuesRepetitionModule: Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<CyclicIssuesRepetitionService>().As<IRepeatCyclicIssues>().InstancePerDependency();
        builder.RegisterType<CyclicIssuesRepetitionWorker>().As<CyclicIssuesRepetitionWorker>().SingleInstance();
    }
}
