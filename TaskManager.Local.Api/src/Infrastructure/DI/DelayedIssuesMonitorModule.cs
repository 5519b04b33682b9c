/*
 * Registers the delayed-issues monitoring service per dependency, and its worker as a single
 * root-container instance.
 */
using Autofac;
using TaskManager.Infrastructure.Issues;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class DelayedIssuesMonitorModule: Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MonitorDelayedIssuesService>().As<IMonitorDelayedIssues>().InstancePerDependency();
        builder.RegisterType<DelayedIssuesMonitorWorker>().AsSelf().SingleInstance();
    }
}
