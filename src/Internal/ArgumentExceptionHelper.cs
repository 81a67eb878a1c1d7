using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ReactiveUI.Primitives.Internal;

/// <summary>
/// Argument checks shared by the public entry points.
/// </summary>
internal static class ArgumentExceptionHelper
{
    /// <summary>
    /// Throws an <see cref="ArgumentNullException"/> when <paramref name="argument"/> is null.
    /// </summary>
    /// <param name="argument">The argument to check.</param>
    /// <param name="paramName">The parameter's name; taken from the caller's expression when omitted.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="argument"/> is null.</exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void ThrowIfNull(
        [NotNull] object? argument,
        [CallerArgumentExpression(nameof(argument))] string? paramName = null) =>
        ArgumentNullException.ThrowIfNull(argument, paramName);
}
