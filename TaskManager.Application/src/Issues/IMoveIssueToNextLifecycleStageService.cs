/*
 * Declares advancing an issue to its next lifecycle stage for an editor at a given date, under a
 * command, and returns a result describing the outcome.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Application.Issues;
namespace TaskManager.Application.Issues;
public interface IMoveIssueToNextLifecycleStageService
{
  IMoveToNextStageResult MoveToNextStage(TaskManager.EventSourcing.Commands.ICommand command, Id<User> editorId, IIssue issue, DateTime currentDate);
}
/// <summary>
/// StageChanged tells whether a move happened; PreviousStage and CurrentStage give the stages
/// before and after the call.
/// </summary>
public interface IMoveToNextStageResult
{
  bool StageChanged { get; }
  IssueLifecycleStage PreviousStage { get; }
  IssueLifecycleStage CurrentStage { get; }
}
