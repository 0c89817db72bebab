/*
 * Exposes pictures keyed by string; only a getter, though the dictionary itself stays mutable.
 */
using System.Collections.Generic;

namespace Ace.Model
{
    public interface IPictureDictionaryModel
	{
		Dictionary<string,Picture> Pictures { get; }
	}
}
