/*
 * Holds the descriptive fields of one imported media file; the example program fills one for its
 * clip, with Fps set to 25.
 */
namespace MovieMaker.Models
{
    /// <summary>
    /// One imported media file.
    /// </summary>
    public class MaterialModel
    {
        public string ID { get; set; }
        public string PreviewPath { get; set; }
        public string FileName { get; set; }
        public string DisplayName { get; set; }
        public string EffectName { get; set; }
        public double Fps { get; set; }
    }
}
