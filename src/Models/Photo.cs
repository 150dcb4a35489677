/*
 * One cached photo: its id and the path of its copy.
 */
namespace TyckTill.Models;

public class Photo
{
    public string Id { get; set; }
    public string ImagePath { get; set; }
}
