/*
 * Menu entry that adds an icon name and a menu type, which defaults to StartParking.
 */
namespace DorneNor.Shared
{
    public class HomeMenuItem : BaseModel
    {
        public HomeMenuItem()
        {
            this.MenuType = MenuType.StartParking;
        }
        
        public string Icon { get; set; }
        public MenuType MenuType { get; set; }
    }
}
