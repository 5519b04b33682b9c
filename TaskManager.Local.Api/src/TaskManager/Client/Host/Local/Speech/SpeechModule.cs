/*
 * Registers the speech transcription services in Autofac and wires one chain of transcription
 * middlewares, picked by a compile-time engine constant. Each middleware is built by a lambda that
 * resolves the next link by its concrete type, so every link is also registered AsSelf. The Google
 * chain ends at the Google API client and the OpenAI chain at the OpenAI client. All middlewares
 * are singletons.
 */
using System.Net.Http;
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TaskManager.Client.Api.Speech;
using TaskManager.Client.Api.Speech.Middlewares;

namespace TaskManager.Client.Host.Local.Speech;

public class SpeechModule : Module
{
    /// <summary>
    /// Because this is a const, only the matching branch is ever registered. Switching engines
    /// needs an edit and a rebuild, and the other branch's types are then absent from the
    /// container.
    /// </summary>
    private const SpeechRecognitionEngine _selectedSpeechRecognitionEngine = SpeechRecognitionEngine.OpenAi;

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<SpeechTranscriptionService>().AsImplementedInterfaces().SingleInstance();
        // One instance per Autofac lifetime scope, shared by everything resolved inside that
        // scope.
        builder.RegisterType<RecordingTranscriber>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<TranscribedIssueCreationCommandsLogger>().AsSelf().SingleInstance();
        // A new builder is created on every resolve, so no two consumers share one.
        builder.RegisterType<IssueCreateCommandBuilder>().AsImplementedInterfaces().InstancePerDependency();

        switch (_selectedSpeechRecognitionEngine)
        {
            case SpeechRecognitionEngine.Google:
                // This is the innermost Google link and receives no other middleware.
                builder.Register(c => new GoogleApiClientMiddleware(
                        c.Resolve<ILoggerFactory>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();

                builder.Register(c => new ConvertAacToLinear16Middleware(
                        c.Resolve<ILoggerFactory>(),
                        c.Resolve<GoogleApiClientMiddleware>(),
                        c.Resolve<IFfmpegSessionFactory>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();

                builder.Register(c => new NormalizeGoogleLanguageCodeMiddleware(
                        c.Resolve<ILoggerFactory>(),
                        c.Resolve<ConvertAacToLinear16Middleware>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();
                break;
            case SpeechRecognitionEngine.OpenAi:
                builder.Register(c => new OpenAiClientMiddleware(
                        c.Resolve<IHttpClientFactory>(),
                        c.Resolve<ILoggerFactory>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();

                // A registration for IFfmpegSessionFactory must exist in the container, or
                // resolving this fails.
                builder.Register(c => new ConvertToAacMiddleware(
                        c.Resolve<ILoggerFactory>(),
                        c.Resolve<OpenAiClientMiddleware>(),
                        c.Resolve<IFfmpegSessionFactory>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();

                // This is the outermost OpenAI link. It gets configuration plus two downstream
                // routes: the converting wrapper and the bare client.
                builder.Register(c => new TranscodeWhenEnabledMiddleware(
                        c.Resolve<IConfiguration>(),
                        c.Resolve<ConvertToAacMiddleware>(),
                        c.Resolve<OpenAiClientMiddleware>()))
                    .AsImplementedInterfaces()
                    .AsSelf()
                    .SingleInstance();
                break;
        }
    }

    private enum SpeechRecognitionEngine
    {
        Google = 0,
        OpenAi = 1,
    }
}
