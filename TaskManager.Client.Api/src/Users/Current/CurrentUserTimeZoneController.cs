/*
 * Sets and reads the current user's time zone. PUT dispatches a SetUserTimeZone command with the
 * submitted value and replies 200. GET queries the read model with UserTimeZoneQuery and wraps the
 * result in a TimeZone property.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Users;

namespace TaskManager.Client.Api.Users.Current;

[Route("users/current/timezone")]
public class CurrentUserTimeZoneController : UserSpecificController
{
    private readonly IDispatchCommand _commandsBus;
    private readonly IReadModel _readModel;

    public CurrentUserTimeZoneController(
        IDispatchCommand commandsBus,
        IReadModel readModel)
    {
        _commandsBus = commandsBus;
        _readModel = readModel;
    }

    [HttpPut]
    public async Task<ActionResult> Set(UserTimeZoneModel model)
    {
        // Replies 200 OK after sending, unlike the other command endpoints in this API, which
        // return 202.
        await _commandsBus.SendAsync<SetUserTimeZone>(
            new SetUserTimeZone(
                this.UserId,
                model.TimeZone));

        return this.Ok();
    }
        
    [HttpGet]
    public ActionResult Get()
    {
        var timeZone = _readModel.Query(
            new UserTimeZoneQuery(
                this.UserId));
            
        return this.Ok(
            new
            {
                TimeZone = timeZone,
            });
    }
}
