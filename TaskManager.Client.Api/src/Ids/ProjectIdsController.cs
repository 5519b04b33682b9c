/*
 * Hands out project ids before any project is created: GET ids/projects/available returns a list
 * of count ids, one per call to the generator.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Domain.Projects;

namespace TaskManager.Client.Api.Ids
{
    using Common = TaskManager.Common;

    [ApiVersionNeutral]
    [Route("ids/projects")]
    public class ProjectIdsController : UserSpecificController
    {
        private readonly IGenerateProjectId _projectIdsGenerator;

        public ProjectIdsController(IGenerateProjectId projectIdsGenerator)
        {
            _projectIdsGenerator = projectIdsGenerator;
        }

        [HttpGet("available")]
        public ActionResult Next(int count = 1)
        {
            var result = new List<Common.Id<Project>>();

            // count defaults to 1; a count of zero or below skips the loop and returns an empty
            // list.
            for (var i = 0; i < count; i++)
            {
                result.Add(_projectIdsGenerator.GenerateNext());
            }

            return Ok(result);
        }
    }
}
