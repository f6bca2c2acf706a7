/*
 * Declares an immutable record pairing a page title with its text.
 */
namespace Xadrez;

public sealed record LessonPage(string Title, string Text);
