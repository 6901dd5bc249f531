/*
 * Expands a named entry of a string dictionary by replacing each embedded tag with the recursively
 * expanded text of the entry that tag names. Tags are bounded by Tagging.TAGCHAR markers and
 * located by ParseTemplate. Resolve then substitutes them from last to first.
 */
using System;
using System.Collections.Generic;

namespace SqlServerDriver
{
	internal class TemplateMap: Dictionary<string,string> 
	{
		internal static string Resolve(string tag, TemplateMap map, bool ignoreMissingTags)
		{
            return Resolve(tag, map, ignoreMissingTags, 0);
		}

        private static string Resolve(string tag, TemplateMap map, bool ignoreMissingTags, int level)
        {
            // Depth beyond 10 is treated as a cycle, such as entry A referring to B while B refers
            // back to A.
            if (level > 10)
            {
                throw new StackOverflowException("Nesting too deep or circular tag reference situation when resolving tag " + tag);
            }

			// A missing tag becomes an empty string when ignoreMissingTags is set; otherwise it
			// throws.
			if (!map.ContainsKey(tag))
			{
                if (ignoreMissingTags)
                {
                    return "";
                }
                else
                {
				    throw new KeyNotFoundException("Tag " + tag + " missing from map");
                }
			}

            string selectedTagData = map[tag];

            TagMap[] colTagMaps = ParseTemplate(selectedTagData);

            // Replacing from the end keeps each earlier tag's recorded Pos valid, since only the
            // text after it changes length.
            for (int i = colTagMaps.GetLength(0) - 1; i >= 0; i--)
            {
                TagMap tm = colTagMaps[i];
                // The markers are removed so the inner name can serve as the dictionary key.
                string resolvedChildTag = tm.Tag.Replace(Tagging.TAGCHAR, "");

                string resolvedTagValue = Resolve(resolvedChildTag, map, ignoreMissingTags, level+1);

                selectedTagData = selectedTagData.Substring(0, tm.Pos) + resolvedTagValue +
                    selectedTagData.Substring(tm.Pos + tm.Tag.Length);

            }

            return selectedTagData;
        }

        private struct TagMap {
            internal string Tag;
            internal int Pos;
        }

        private static TagMap[] ParseTemplate(string template)
        {
            List<TagMap> ofReturn = new List<TagMap>();

            int startPos = template.IndexOf( Tagging.TAGCHAR );

            if (startPos != -1)
            {
                // Offsets of 2 step over two-character markers. Each closing search starts past
                // the opening marker, and each next opening search starts past the closing one.
                int i = -2;

                while (true)
                {
                    startPos = template.IndexOf(Tagging.TAGCHAR, i + 2);

                    int endPos = template.IndexOf(Tagging.TAGCHAR, startPos + 2);
                    i = endPos;

                    // The loop stops when no opening marker remains or no closing marker follows,
                    // so an unmatched opening marker is ignored.
                    if (startPos == -1 || endPos <= startPos)
                    {
                        break;
                    }

                    TagMap tm = new TagMap();
                    tm.Pos = startPos;
                    tm.Tag = template.Substring(startPos, endPos - startPos + 2);

                    ofReturn.Add(tm);
                }

            }

            return ofReturn.ToArray();
        }
    }
}
