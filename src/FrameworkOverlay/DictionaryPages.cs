using CoreFramework;

using System;

namespace FrameworkOverlay {
	[Serializable]
	public class DictionaryPages : SerializableDictionary<PageType, PageView> { }
}
