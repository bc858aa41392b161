namespace ELLEDEX.MapLibrary.Map { public interface ScrollMap {} public interface BaseRichTextBox {} }
