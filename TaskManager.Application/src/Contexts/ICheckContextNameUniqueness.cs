/*
 * Declares a check of whether a context name is unique, given that context's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Contexts;
public interface ICheckContextNameUniqueness
{
  bool CheckIsUnique(string contextName, Id<Context> id);
}
