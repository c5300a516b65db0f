/*
 * Wraps the game's lobby status widget through a table of native function pointers. After
 * BindNative validates and stores the table, each public method passes the stored Target plus its
 * argument to the matching pointer. String arguments are pinned for the length of the call, ints
 * go through unchanged, and visibility becomes 1 or 0. BindNative must come before any other call,
 * as the wrappers use _binding without checks.
 */
using OblivionMpCSharpMod.Interop.Systems;
using BraviLor.Api.Attributes;

namespace OblivionMpCSharpMod.UI;

internal sealed class LobbyStatusWidget : INativeBindable<LobbyStatusWidget.NativeBinding>
{
    private NativeBinding _binding;
    public void BindNative(NativeBinding binding)
    {
        // A binding with any null pointer throws here and is not stored.
        binding.EnsureValid();
        _binding = binding;
    }

    public unsafe void SetConnectedCount(int count)
    {
        // The count goes to the native side unchanged, zero included.
        _binding.SetConnectedCount(_binding.Target, count);
    }

    /// <summary>
    /// A pinned string ends in a null char, so the game reads it as a terminated UTF-16 string and
    /// may not keep the pointer past the call.
    /// </summary>
    public unsafe void AddPlayer(string nickname)
    {
        fixed (char* chars = nickname)
        {
            _binding.AddPlayer(_binding.Target, chars);
        }
    }

    /// <summary>
    /// Players are identified to the native side only by nickname text; no id is passed.
    /// </summary>
    public unsafe void RemovePlayer(string nickname)
    {
        fixed (char* chars = nickname)
        {
            _binding.RemovePlayer(_binding.Target, chars);
        }
    }

    public unsafe void SetConnectedText(string text)
    {
        fixed (char* chars = text)
        {
            _binding.SetConnectedText(_binding.Target, chars);
        }
    }

    public unsafe void SetVisibility(bool visible)
    {
        _binding.SetVisibility(_binding.Target, visible ? 1 : 0);
    }

    [DeriveNativeBinding]
    public unsafe struct NativeBinding
    {
        public void* Target;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetConnectedCount;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetMaxConnectedCount;
        public delegate* unmanaged[Cdecl]<void*, char*, void> AddPlayer;
        public delegate* unmanaged[Cdecl]<void*, char*, void> RemovePlayer;
        public delegate* unmanaged[Cdecl]<void*, char*, void> SetConnectedText;
        public delegate* unmanaged[Cdecl]<void*, int, void> SetVisibility;

        /// <summary>
        /// True only when Target and all six function pointers are non-null; the throwing check
        /// below tests the same fields.
        /// </summary>
        public bool IsValid =>
            Target != null
            && SetConnectedCount != null
            && SetMaxConnectedCount != null
            && AddPlayer != null
            && RemovePlayer != null
            && SetConnectedText != null
            && SetVisibility != null;

        public void EnsureValid()
        {
            EnsureValid("NativeBinding");
        }

        /// <summary>
        /// Tests Target and then each pointer in declaration order, throwing on the first null with
        /// path as the prefix. With the default path, a null AddPlayer reports
        /// "NativeBinding.AddPlayer is null" even if later pointers are null too.
        /// </summary>
        public void EnsureValid(string path)
        {
            if (Target == null)
            {
                throw new InvalidOperationException(path + ".Target is null");
            }
            if (SetConnectedCount == null)
            {
                throw new InvalidOperationException(path + ".SetConnectedCount is null");
            }
            if (SetMaxConnectedCount == null)
            {
                throw new InvalidOperationException(path + ".SetMaxConnectedCount is null");
            }
            if (AddPlayer == null)
            {
                throw new InvalidOperationException(path + ".AddPlayer is null");
            }
            if (RemovePlayer == null)
            {
                throw new InvalidOperationException(path + ".RemovePlayer is null");
            }
            if (SetConnectedText == null)
            {
                throw new InvalidOperationException(path + ".SetConnectedText is null");
            }
            if (SetVisibility == null)
            {
                throw new InvalidOperationException(path + ".SetVisibility is null");
            }
        }
    }
}
