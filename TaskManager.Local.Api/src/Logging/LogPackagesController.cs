/*
 * Accepts an anonymous POST asking for a logs package. It assigns the package a fresh numeric id
 * and a generated name, then dispatches a CollectLogs command carrying both.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.LogsPackages;
using TaskManager.Common.IdGeneration;
using TaskManager.EventSourcing.Commands;
using TaskManager.LogsCollector;

namespace TaskManager.Local.Api.Logging;

[Route("logs/shipments")]
public class LogPackagesController : ControllerBase
{
    private readonly IGenerateLogShipmentPackageUniqueName _nameGenerator;
    private readonly IGenerateIdentifier _idGenerator;
    private readonly IDispatchCommand _commands;
    
    public LogPackagesController(
        IGenerateLogShipmentPackageUniqueName nameGenerator,
        IGenerateIdentifier idGenerator,
        IDispatchCommand commands)
    {
        _nameGenerator = nameGenerator;
        _idGenerator = idGenerator;
        _commands = commands;
    }
    
    [HttpPost]
    [AllowAnonymous]
    [ApiVersionNeutral]
    public async Task<ActionResult> CollectLogs(LogsCollectionModel model = null)
    {
        long packageId = _idGenerator.Next();
        string packageName = _nameGenerator.Generate(model?.SessionId);
        
        var command = new CollectLogs(packageId, packageName);
        await _commands.SendAsync(command);
        
        // Answers 201 with a Location under /logs/shipments. The id is sent as a string, so a
        // 64-bit value survives JSON parsers that read numbers as doubles.
        return Created($"/logs/shipments/{packageId}", new
        {
            PackageId = packageId.ToString(),
            PackageName = packageName
        });
    }
}

public class LogsCollectionModel
{
    public string SessionId { get; set; }
}
