/*
 * Maps between numbered colour presets and hex colour strings in both directions. Eleven presets,
 * 0 to 10, each have one colour. The reverse table is built from the forward one, so each colour
 * maps back to exactly one preset.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Contexts;
using TaskManager.ReadModel.Contexts;

namespace TaskManager.Infrastructure.Contexts
{
    public class ContextColorPresetsMapperService : IMapContextPresetsColors,
                                                    IMapContextColorsToPresetNum
    {
        private static readonly ConcurrentDictionary<int, string> _colorsByPreset = new ConcurrentDictionary<int, string>(new Dictionary<int, string>
        {
            { 0, "#999999" },
            { 1, "#9910AE" },
            { 2, "#4B48B3" },
            { 3, "#478DF2" },
            { 4, "#3DB8D2" },
            { 5, "#53B051" },
            { 6, "#C9E03E" },
            { 7, "#F9DA1B" },
            { 8, "#F8941C" },
            { 9, "#F73418" },
            { 10, "#E328A8" }
        });

        /// <summary>
        /// Built by swapping keys and values, which needs every colour in the table above to be
        /// distinct.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> _presetsByColor = new ConcurrentDictionary<string, int>(_colorsByPreset.ToDictionary(x => x.Value, x => x.Key));

        public string GetColor(int presetNum)
        {
            // An unknown preset number falls back to the first entry the dictionary enumerates
            // instead of failing.
            if (!_colorsByPreset.TryGetValue(presetNum, out string color))
                color = _colorsByPreset.First().Value;

            return color;
        }

        public int GetPresetNum(string color)
        {
            if (color == null)
                return 0;

            // The table holds uppercase hex, so input is uppercased first: "#f73418" becomes
            // "#F73418" and gives 9. Nothing else is normalised, so "F73418" without '#' is not
            // found.
            _presetsByColor.TryGetValue(color.ToUpperInvariant(),
                out int presetNum);

            // A failed lookup leaves presetNum at its default of 0, so unknown colours, like null,
            // map to preset 0.
            return presetNum;
        }
    }
}
