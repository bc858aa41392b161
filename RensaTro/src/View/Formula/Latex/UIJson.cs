/*
 * Base for small UI descriptions that can be loaded from JSON, serialized through their public
 * members by JavaScriptSerializer, and turned into a WPF element by CreateView; every kind shares
 * Margin.
 */
using System.Web.Script.Serialization;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace RensaTro.View.Formula.Latex
{
    public abstract class UIJson
    {
        public string Margin = "0,0,0,0";

        public virtual bool InitFromJson(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            return InitFromJObject(jsonObject);
        }

        public abstract bool InitFromJObject(JObject jObject);

        public virtual string ToSon()
        {
            return new JavaScriptSerializer().Serialize(this);
        }

        public abstract UIElement CreateView();
    }
}
