/*
 * Exposes two sync endpoints under "sync". The POST returns the state that StateSyncService
 * computes for a client's last known change id and the caller's device. The GET returns the user's
 * current change id from the state-changes store, so a client can compare it with its own.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Identity;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Client.Api.StateSync;

[Route("sync")]
public class StateSynchronizationController : UserSpecificController
{
    private readonly StateSyncService _syncService;
    private readonly IStateChangesDataStore _stateChangesStore;

    public StateSynchronizationController(StateSyncService syncService, IStateChangesDataStore stateChangesStore)
    {
        _syncService = syncService;
        _stateChangesStore = stateChangesStore;
    }

    [HttpPost]
    public async Task<IActionResult> GetState(StateSynchronizationModel model)
    {
        var state = await _syncService.GetState(model.ChangeId, Request.GetDeviceId().Value);

        return Ok(state);
    }

    [HttpGet("current-state")]
    public async Task<IActionResult> GetState()
    {
        var changeId = await _stateChangesStore.GetCurrentChangeId(Request.GetUserId());

        return Ok(new
        {
            ChangeId = changeId
        });
    }
}
