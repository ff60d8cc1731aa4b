/*
 * Response payload with no members of its own, so it carries only Payload's Id.
 */
namespace CDMRPC
{
    public class Response : Payload
    {
    }
}
