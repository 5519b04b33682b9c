using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace TaskManager.Infrastructure.Fulltext.Common;

/// <summary>
/// Filters <see cref="StandardTokenizer"/> with <see cref="StandardFilter"/>, <see cref="LowerCaseFilter"/>, <see cref="ASCIIFoldingFilter"/> and <see cref="StopFilter"/>, using a list of
/// stop words.
///
/// Override of <see cref="StopwordAnalyzerBase"/> to change language filter.
/// </summary>
public class ASCIIFoldingAnalyzer : StopwordAnalyzerBase
{
    /// <summary>
    /// Tokens longer than this many characters are discarded, not truncated.
    /// </summary>
    public const int DEFAULT_MAX_TOKEN_LENGTH = 255;

    /// <summary>
    /// The default set of stop words.
    /// </summary>
    public static readonly CharArraySet STOP_WORDS_SET = StopWordsSets.DEFAULT_STOP_WORDS_SET;

    /// <summary>
    /// Mutable per analyzer; a change reaches a reused token stream only when its reader is reset.
    /// </summary>
    private int maxTokenLength = DEFAULT_MAX_TOKEN_LENGTH;

    /// <summary>
    /// Builds an analyzer with the given stop words.
    /// </summary>
    /// <param name="matchVersion"> lucene compatibility version </param>
    /// <param name="stopWords"> a stopword set </param>
    public ASCIIFoldingAnalyzer(LuceneVersion matchVersion, CharArraySet stopWords) : base(matchVersion, stopWords)
    {
    }

    /// <summary>
    /// Builds an analyzer with the default stop words (<see cref="STOP_WORDS_SET"/>).
    /// </summary>
    /// <param name="matchVersion"> lucene compatibility version </param>
    public ASCIIFoldingAnalyzer(LuceneVersion matchVersion) : this(matchVersion, STOP_WORDS_SET)
    {
    }

    /// <summary>
    /// Builds an analyzer with the stop words from the given reader. </summary>
    /// <param name="matchVersion"> lucene compatibility version </param>
    /// <param name="stopwords"> Reader to read stop words from </param>
    public ASCIIFoldingAnalyzer(LuceneVersion matchVersion, TextReader stopwords)
        : this(matchVersion, LoadStopwordSet(stopwords, matchVersion))
    {
    }

    /// <summary>
    /// Set maximum allowed token length.  If a token is seen
    /// that exceeds this length then it is discarded.  this
    /// setting only takes effect the next time a token stream
    /// is created.
    /// </summary>
    public int MaxTokenLength
    {
        get => maxTokenLength;
        set => maxTokenLength = value;
    }

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        // Order matters: lowercasing and folding run before the stop filter, so stop words are
        // matched in folded lowercase form.
        var src = new StandardTokenizer(m_matchVersion, reader);
        src.MaxTokenLength = maxTokenLength;
        TokenStream tok = new StandardFilter(m_matchVersion, src);
        tok = new LowerCaseFilter(m_matchVersion, tok);
        tok = new ASCIIFoldingFilter(tok);
        tok = new StopFilter(m_matchVersion, tok, m_stopwords);
        return new TokenStreamComponentsAnonymousInnerClassHelper(this, src, tok, reader);
    }

    private class TokenStreamComponentsAnonymousInnerClassHelper : TokenStreamComponents
    {
        private readonly ASCIIFoldingAnalyzer outerInstance; 
        private TextReader reader;
        private readonly StandardTokenizer src;

        public TokenStreamComponentsAnonymousInnerClassHelper(ASCIIFoldingAnalyzer outerInstance, StandardTokenizer src, TokenStream tok, TextReader reader)
            : base(src, tok)
        {
            this.outerInstance = outerInstance;
            this.reader = reader;
            this.src = src;
        }

        /// <summary>
        /// Reapplies the current maximum token length each time the cached components get a new
        /// reader, so MaxTokenLength changes take effect on reuse.
        /// </summary>
        protected override void SetReader(TextReader reader)
        {
            src.MaxTokenLength = outerInstance.maxTokenLength;
            base.SetReader(reader);
        }
    }
}
