// Replaces MvvmCross 4's Json plugin (IMvxJsonConverter in MvvmCross.Platform.Platform, MvxJsonConverter in
// MvvmCross.Plugins.Json); hands on to Newtonsoft.Json.
using MvvmCross.Platform.Platform;
using Newtonsoft.Json;

namespace MvvmCross.Platform.Platform
{
    public interface IMvxJsonConverter
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
    }
}

namespace MvvmCross.Plugins.Json
{
    public class MvxJsonConverter : IMvxJsonConverter
    {
        public string SerializeObject(object toSerialise)
        {
            return JsonConvert.SerializeObject(toSerialise);
        }

        public T DeserializeObject<T>(string inputText)
        {
            return JsonConvert.DeserializeObject<T>(inputText);
        }
    }
}
