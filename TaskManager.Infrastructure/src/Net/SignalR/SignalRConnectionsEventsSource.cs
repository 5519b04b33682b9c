/*
 * Publishes SignalR connection metrics through an EventSource. Callers report connects, normal
 * disconnects and broken connections by id, and the live set is kept in a concurrent dictionary
 * with case-insensitive keys. Two incrementing counters record stopped and broken connections,
 * counted only when the id was still live, so repeated reports for one id count once. A timer
 * counts the live set per transport type every two seconds and writes one MetricEvent each for
 * WebSockets, long polling, server-sent events and None. Dispose stops the timer.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using Microsoft.AspNetCore.Http.Connections;
using TaskManager.Common.Performance.EventCounters;

namespace TaskManager.Infrastructure.Net.SignalR;

[EventSource(Name = SOURCE_NAME)]
public class SignalRConnectionsEventsSource : EventSource, ITrackSignalRConnections {
    public const string SOURCE_NAME = "ping-signal-r-connections";

    public const string BROKEN_CONNECTIONS_COUNT = "Broken connections count";

    public const string STOPPED_CONNECTIONS_COUNT = "Stopped connections count";

    public const string ACTIVE_WEB_SOCKETS_COUNT = "Active websocket connections count";

    public const string ACTIVE_LONG_POLLING_COUNT = "Active long polling connections count";

    public const string ACTIVE_SERVER_SENT_EVENTS_COUNT = "Active server sent events connections count";

    public const string ACTIVE_UNKNOWN_TYPE_CONNECTIONS_COUNT = "Active unknown connections count";

    public static readonly SignalRConnectionsEventsSource Instance = new();

    // === Connections

    private readonly ConcurrentDictionary<string, HttpTransportType> _activeConnections;

    // === Counters

    private readonly IncrementingEventCounter _brokenConnectionsCounter;

    /// <summary>
    /// IncrementingEventCounter reports how many increments happened since the previous poll, not a
    /// running total; the broken counter above works the same way.
    /// </summary>
    private readonly IncrementingEventCounter _stoppedConnectionsCounter;

    /// <summary>
    /// This and the three gauges below are written only by OnTimerTick, each with the current live
    /// count for one transport type.
    /// </summary>
    private readonly MetricEvent _activeWebSocketsCounter;

    private readonly MetricEvent _activeLongPollingCounter;

    private readonly MetricEvent _activeServerSentEventsCounter;

    private readonly MetricEvent _activeUnknownConnectionTypeCounter;

    /// <summary>
    /// Kept in a field so the timer stays referenced and can be disposed; it first fires two
    /// seconds after construction, then every two seconds.
    /// </summary>
    private readonly Timer _timer;

    public SignalRConnectionsEventsSource() {
        // Ids that differ only in case count as one connection.
        _activeConnections = new ConcurrentDictionary<string, HttpTransportType>(StringComparer.InvariantCultureIgnoreCase);

        _brokenConnectionsCounter = new IncrementingEventCounter(BROKEN_CONNECTIONS_COUNT, this);
        _stoppedConnectionsCounter = new IncrementingEventCounter(STOPPED_CONNECTIONS_COUNT, this);

        _activeWebSocketsCounter = new MetricEvent(ACTIVE_WEB_SOCKETS_COUNT, this);
        _activeLongPollingCounter = new MetricEvent(ACTIVE_LONG_POLLING_COUNT, this);
        _activeServerSentEventsCounter = new MetricEvent(ACTIVE_SERVER_SENT_EVENTS_COUNT, this);
        _activeUnknownConnectionTypeCounter = new MetricEvent(ACTIVE_UNKNOWN_TYPE_CONNECTIONS_COUNT, this);

        _timer = new Timer(OnTimerTick, this, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    /// <summary>
    /// NonEvent stops EventSource from treating this method as an event definition; the same holds
    /// for the other NonEvent members below.
    /// </summary>
    [NonEvent]
    private void OnTimerTick(object state) {
        // Each Count walks its own snapshot of Values, so under concurrent changes the four gauges
        // may reflect slightly different moments.
        int activeWebSockets = _activeConnections.Values.Count(x => x == HttpTransportType.WebSockets);
        _activeWebSocketsCounter.Write(activeWebSockets);

        int activeLongPolling = _activeConnections.Values.Count(x => x == HttpTransportType.LongPolling);
        _activeLongPollingCounter.Write(activeLongPolling);

        int activeServerSentEvents = _activeConnections.Values.Count(x => x == HttpTransportType.ServerSentEvents);
        _activeServerSentEventsCounter.Write(activeServerSentEvents);

        // HttpTransportType is a flags enum: a combined value such as WebSockets | LongPolling
        // matches none of these four checks and shows in no gauge.
        int activeUnknown = _activeConnections.Values.Count(x => x == HttpTransportType.None);
        _activeUnknownConnectionTypeCounter.Write(activeUnknown);
    }

    #region ITrackSignalRConnections members

    [NonEvent]
    public Task MarkConnectedAsync(string id, HttpTransportType transportType) {
        // If the same id is reported again, TryAdd keeps the transport type from the first report.
        _activeConnections.TryAdd(id, transportType);
        return Task.CompletedTask;
    }

    [NonEvent]
    public Task MarkDisconnectedAsync(string id) {
        // The counter moves only on an actual removal, so a repeat disconnect, or a disconnect
        // after a broken report, is not counted again.
        if (_activeConnections.TryRemove(id, out _)) {
            _stoppedConnectionsCounter.Increment();
        }

        return Task.CompletedTask;
    }

    [NonEvent]
    public Task MarkBrokenAsync(string id) {
        // Works like MarkDisconnectedAsync, so whichever call removes the id first decides which
        // of the two counters moves.
        if (_activeConnections.TryRemove(id, out _)) {
            _brokenConnectionsCounter.Increment();
        }

        return Task.CompletedTask;
    }

    #endregion

    [NonEvent]
    protected override void Dispose(bool disposing) {
        if (disposing) {
            // Stopping the timer ends the periodic gauge writes before the base EventSource is
            // disposed.
            _timer?.Dispose();
        }

        base.Dispose(disposing);
    }
}
