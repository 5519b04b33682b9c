/*
 * Fixed, read-only set of short Polish and English function words used as stop words; ignoreCase
 * is false, so only tokens that are already lowercase match.
 */
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace TaskManager.Infrastructure.Fulltext.Common;

public class StopWordsSets
{
    public static readonly CharArraySet
        DEFAULT_STOP_WORDS_SET = CharArraySet.UnmodifiableSet(new CharArraySet(LuceneVersion.LUCENE_48, [
            "i",
            "na",
            "z",
            "w",
            "o",
            "do",
            "and",
            "in",
            "of",
            "the",
            "ze"
        ], false));
}
