/*
 * Holds the two string arrays that CoreJsonExampleDelegate concatenates, someData first, into one
 * list.
 */
namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    public class ExampleResponseDto
    {
        public string[] someData;
        public string[] moreData;
    }
}
