namespace Win7.Sqlite {
    using Newtonsoft.Json;
    using System.Text;

    /// <summary>
    /// One frame of the text engine: UTF-8 JSON followed by the end token "\0".
    /// </summary>
    public static class MessageSerializer {
        public static byte[] Serialize(this object value) {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value) + "\0");
        }

        public static T Deserialize<T>(this byte[] frame) {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(frame).TrimEnd('\0'));
        }
    }
}
