/*
 * Base for models that are stored in SQLite and serialized to JSON. Each instance gets a fresh
 * Guid as its primary key, and PropertyChanged lets bound views refresh. The picker and
 * autocomplete helpers are neither stored nor serialized. The constructor uses the runtime type,
 * so every public string property with a setter on a derived class also starts as an empty string
 * rather than null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;

namespace JalteTo.Mobile.Core.Models.Base
{
    public class BaseModel : INotifyPropertyChanged
    { 
        private string _remarks;


        [PrimaryKey]
        public Guid GUID { get; set; }

        public string Remarks { get => _remarks;
            set{
                _remarks = value;
                OnPropertyChanged(nameof(Remarks));
            }
        
        }

        [Ignore]
        [JsonIgnore]
        public string PickerDisplayText { get; set; }

        [Ignore]
        [JsonIgnore]
        public bool IsAutoCompleteGeneratedItem { get; set; }

        public BaseModel()
        {
            GUID = Guid.NewGuid();

            var properties = GetType().GetProperties().Where(x => x.PropertyType == typeof(string) && x.CanWrite).ToList();
            foreach (var property in properties)
            {
                property.SetValue(this,string.Empty);
            }


        }





        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }



    }
}
