// Stand-in for the serializable dictionary add-on (global namespace): a plain Dictionary that Newtonsoft can fill from a JSON object.
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
