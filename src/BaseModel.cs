/*
 * Base item with a title, details and a numeric id; HomeMenuItem derives from it.
 */
namespace DorneNor.Shared
{
    public class BaseModel
    {
        public BaseModel()
        {
            
        }
        public string Title { get; set; }
        public string Details { get; set; }
        public int Id { get; set; }
    }
}
