/*
 * A task's Id and enabled flag. The request form adds the task's argument string.
 */
namespace SureCheck.Models
{
    public class TaskResponse
    {
        public string Id { get; set; }
        public bool Enabled { get; set; }
    }

    public class TaskRequest : TaskResponse
    {
        public string Arguments { get; set; }
    }
}
