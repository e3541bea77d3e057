/*
 * Holds tasks in a list kept by the controller. Its actions filter the list, append to it, or
 * switch one task's enabled flag.
 */
using Microsoft.AspNetCore.Mvc;
using SureCheck.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SureCheck.Controllers
{
    /// <summary>
    /// Keeps the scheduled tasks. The operating system's task scheduler is the host's; none runs here.
    /// </summary>
    public class TasksController : ControllerBase
    {
        private List<TaskRequest> tasks = new List<TaskRequest>();

        public IActionResult GetTasks(string filter, bool enabledOnly)
        {
            // Contains is ordinal and case-sensitive. When enabledOnly is false, every task whose
            // arguments match is kept.
            return Ok(tasks.Where(t => t.Arguments.Contains(filter) && (t.Enabled || !enabledOnly)).ToList());
        }

        public IActionResult Get(string id, bool enabledOnly)
        {
            var task = tasks.FirstOrDefault(t => t.Id == id && (t.Enabled || !enabledOnly));

            return task == null ? (IActionResult)NotFound() : Ok(task);
        }

        public IActionResult Post(TaskRequest task)
        {
            // An Id sent by the caller is kept, and only a null one is replaced by a new Guid.
            // Duplicates are not checked, so Get returns the first task added with that Id.
            task.Id = task.Id ?? Guid.NewGuid().ToString();
            tasks.Add(task);

            return Ok(task);
        }

        public IActionResult Put(string id, TaskResponse task)
        {
            var kept = tasks.FirstOrDefault(t => t.Id == id);

            if (kept == null)
            {
                return NotFound();
            }

            // Only the enabled flag is copied; the kept task's Id and Arguments stay unchanged.
            kept.Enabled = task.Enabled;

            return Ok(kept);
        }
    }
}
