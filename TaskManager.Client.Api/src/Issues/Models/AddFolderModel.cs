/*
 * Request model binding two strings, Path and Name, from the client.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace TaskManager.Client.Api.Issues.Models
{
    public class AddFolderModel
    {
        public string Path { get; set; }

        public string Name { get; set; }
    }
}
