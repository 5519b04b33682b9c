/*
 * Declares how projections write views of one TView type. A target view is located either by an
 * IViewSpecification or by an IViewByIdSpecification. The change is applied by an Action that
 * receives only the view, or by one that also receives the triggering event. Every Initialize,
 * Update or SetSingle overload without an event takes an IMaterializedViewChangeSource instead.
 * The Initialize and SetSingle overloads that use an IViewSpecification together with an event,
 * plus the event-less Initialize by IViewSpecification, also take an explicit viewId string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Views;

/// <summary>
/// Writer used to create and update view state
/// </summary>
/// <typeparam name="TView">View type</typeparam>
[SuppressMessage(
    "Major Code Smell",
    "S2436:Types and methods should not have too many generic parameters",
    Justification = "We accept more complex interfaces for writing")]
public interface IProjectionWriter<TView> where TView : IView
{
    /// <summary>
    /// viewsFactory receives the event and a function that turns a view id string into a TView, and
    /// returns the views to insert, so one event can yield several views.
    /// </summary>
    void InsertMany<TEvent>(
        Func<TEvent, Func<string /*viewId*/, TView>, IEnumerable<TView>> viewsFactory,
        TEvent @event) where TEvent : IEvent;

    void Initialize(
        IViewSpecification<TView> specification,
        Action<TView> updateAction,
        IMaterializedViewChangeSource changeSource,
        string viewId);

    void Initialize<TEvent>(
        IViewSpecification<TView> specification,
        Action<TView, TEvent> updateAction,
        TEvent @event,
        string viewId) where TEvent : IEvent;

    /// <summary>
    /// The only overload that takes both an event and an explicit change source.
    /// </summary>
    void Initialize<TEvent>(
        IViewByIdSpecification<TView> specification,
        Action<TView, TEvent> updateAction,
        TEvent @event,
        IMaterializedViewChangeSource source) where TEvent : IEvent;

    void Initialize(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView> updateAction,
        IMaterializedViewChangeSource changeSource);

    void Initialize<TEvent>(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView, TEvent> updateAction,
        TEvent @event) where TEvent : IEvent;

    /// <summary>
    /// Works on an already obtained view rather than on a specification.
    /// </summary>
    void MarkInitialized(TView view);

    void Update(
        IViewSpecification<TView> specification,
        Action<TView> updateAction,
        IMaterializedViewChangeSource changeSource);

    void Update<TEvent>(
        IViewSpecification<TView> specification,
        Action<TView, TEvent> updateAction,
        TEvent @event) where TEvent : IEvent;

    void Update(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView> updateAction,
        IMaterializedViewChangeSource changeSource);

    void Update<TEvent>(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView, TEvent> updateAction,
        TEvent @event) where TEvent : IEvent;

    void SetSingle<TEvent>(
        IViewSpecification<TView> specification,
        Action<TView, TEvent> updateAction,
        TEvent @event,
        string viewId) where TEvent : IEvent;

    void SetSingle(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView> updateAction,
        IMaterializedViewChangeSource changeSource);

    void SetSingle<TEvent>(
        IViewByIdSpecification<TView> viewIdSpecification,
        Action<TView, TEvent> updateAction,
        TEvent @event) where TEvent : IEvent;
}
