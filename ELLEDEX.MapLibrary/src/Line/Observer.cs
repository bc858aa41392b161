/*
 * Callback interface receiving property changes as a string key and an untyped value.
 */
using ELLEDEX.Business.Model.Line;

namespace ELLEDEX.MapLibrary.Line
{
    public interface Observer
    {
        void OnPropertyChanged(string key, object value);
    }
}
