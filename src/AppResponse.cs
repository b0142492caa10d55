/*
 * Base type that gives responses a request id string.
 */
namespace DorneNor.Shared
{
    public class AppResponse
    {
        public string requestId { get; set; }
    }
}
