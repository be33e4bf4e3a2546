/*
 * Pairs a numeric theme ID and a name with the ResourceDictionary that ThemeService swaps into the
 * application's merged resources.
 */
using Xamarin.Forms;

namespace GaltaDor.Services
{
    public class Theme
    {
        public int ThemeID { get; set; }
        public string Name { get; set; }
        public ResourceDictionary ResourceDictionary { get; set; }

        public Theme(int id, string name, ResourceDictionary resourceDictionary)
        {
            ThemeID = id;
            Name = name;
            ResourceDictionary = resourceDictionary;
        }
    }
}
