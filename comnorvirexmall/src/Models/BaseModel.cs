using System.ComponentModel;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// Base of the models whose properties are bound and change on screen.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
