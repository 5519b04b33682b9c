/*
 * Registers one shared ffmpeg session factory in Autofac under each interface it implements.
 */
using Autofac;
using TaskManager.Client.Api.Speech;

namespace TaskManager.Client.Host.Local.Ffmpeg;

public class FfmpegModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<FfmpegSessionFactory>().AsImplementedInterfaces().SingleInstance();
    }
}
