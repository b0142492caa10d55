/*
 * Carries an error message paired with the identifier of its request.
 */
namespace DorneNor.Shared
{
  internal class AppErrorResponse
  {
    public string error { get; set; }
    public string requestId { get; set; }
  }
}
