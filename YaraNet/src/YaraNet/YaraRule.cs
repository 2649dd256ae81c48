/*
 * The other half of YaraRule: copies a matched native rule into the managed members. Metadata
 * values become text: strings as they are, integers in invariant digits, booleans as "True" or
 * "False" so that Boolean.Parse and Convert.ToBoolean read them. Strings holds the identifiers of
 * the rule's strings ("$a", ...).
 */
using System.Globalization;

namespace YaraNet
{
	public partial class YaraRule
	{
		private unsafe void parseRule(_YR_RULE* rule)
		{
			Identifier = new string(rule->identifier);
			Namespace = new string(rule->ns->name);

			for (sbyte* tag = rule->tags; tag != null && *tag != 0; )
			{
				Tags.Add(new string(tag));
				while (*tag++ != 0)
				{
				}
			}

			for (_YR_META* meta = rule->metas; meta != null;
				meta = (meta->flags & _YR_META.META_FLAGS_LAST_IN_RULE) != 0 ? null : meta + 1)
			{
				string value;
				if (meta->type == _YR_META.META_TYPE_STRING)
					value = new string(meta->@string);
				else if (meta->type == _YR_META.META_TYPE_BOOLEAN)
					value = (meta->integer != 0).ToString();
				else
					value = meta->integer.ToString(CultureInfo.InvariantCulture);
				Metadata[new string(meta->identifier)] = value;
			}

			for (_YR_STRING* str = rule->strings; str != null;
				str = (str->flags & _YR_STRING.STRING_FLAGS_LAST_IN_RULE) != 0 ? null : str + 1)
			{
				Strings.Add(new string(str->identifier));
			}
		}
	}
}
