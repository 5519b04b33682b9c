/*
 * Request model binding a single integer, ChangesId, from the client.
 */
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Issues.Contract;

namespace TaskManager.Client.Api.Issues.Models;

public class AcknowledgeChangesModel
{
    public int ChangesId { get; set; }
}
