namespace App.Launcher
{
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"System.Text.RegularExpressions.Generator", @"8.0.14.26413")]
  internal sealed class PrefixedTokenRegex : global::System.Text.RegularExpressions.Regex
  {
    private PrefixedTokenRegex()
    {
      pattern = global::App.Strings.StringTable.Text000();
      roptions = global::System.Text.RegularExpressions.RegexOptions.CultureInvariant;
      global::System.Text.RegularExpressions.Regex.ValidateMatchTimeout(global::App.Launcher.RegexSettings.MatchTimeout);
      internalMatchTimeout = global::App.Launcher.RegexSettings.MatchTimeout;
      factory = new PrefixedTokenRunnerFactory();
      capsize = 1;
    }

    internal static readonly PrefixedTokenRegex Instance = new PrefixedTokenRegex();

    private sealed class PrefixedTokenRunnerFactory : global::System.Text.RegularExpressions.RegexRunnerFactory
    {
      protected override global::System.Text.RegularExpressions.RegexRunner CreateInstance() => new PrefixedTokenRunner();

      private sealed class PrefixedTokenRunner : global::System.Text.RegularExpressions.RegexRunner
      {
        protected override void Scan(global::System.ReadOnlySpan<char> inputSpan)
        {
          if (TryFindNextPossibleStartingPosition(inputSpan) && !this.TryMatchAtCurrentPosition(inputSpan))
          {
            runtextpos = inputSpan.Length;
          }
        }

        private bool TryFindNextPossibleStartingPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;

          if (pos <= inputSpan.Length - 41 && pos == 0)
          {
            return true;
          }

          runtextpos = inputSpan.Length;
          return false;
        }

        private bool TryMatchAtCurrentPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;
          global::System.Int32 matchStart = pos;
          global::System.ReadOnlySpan<char> slice = inputSpan.Slice(pos);

          if (pos != 0)
          {
            return false;
          }
          // Check we have at least 41 chars
          if ((uint)slice.Length < (uint)41)
          {
            return false;
          }
          // Check first 32 chars are hex digits
          if (global::System.MemoryExtensions.IndexOfAnyExcept(slice.Slice(0, 32), global::App.Launcher.RegexSettings.Token32Chars) >= 0)
          {
            return false;
          }
          if (!global::System.MemoryExtensions.StartsWith(slice.Slice(32), (global::System.ReadOnlySpan<char>)global::App.Strings.StringTable.GetPrefixedTokenTail()))
          {
            return false;
          }

          // At end: if at last char, must be \n
          if ((uint)(42) < (uint)(slice.Length) || ((uint)(41) < (uint)(slice.Length) && slice[41] != '\n'))
          {
            return false;
          }

          pos += 41; // 41-char match
          runtextpos = pos;
          Capture(0, matchStart, pos);

          return true;
        }
      }
    }
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"System.Text.RegularExpressions.Generator", @"8.0.14.26413")]
  internal sealed class Token32Regex : global::System.Text.RegularExpressions.Regex
  {
    private Token32Regex()
    {
      pattern = global::App.Strings.StringTable.Text001();
      roptions = global::System.Text.RegularExpressions.RegexOptions.CultureInvariant;
      global::System.Text.RegularExpressions.Regex.ValidateMatchTimeout(global::App.Launcher.RegexSettings.MatchTimeout);
      internalMatchTimeout = global::App.Launcher.RegexSettings.MatchTimeout;
      factory = new Token32RunnerFactory();
      capsize = 1;
    }

    internal static readonly Token32Regex Instance = new Token32Regex();

    private sealed class Token32RunnerFactory : global::System.Text.RegularExpressions.RegexRunnerFactory
    {
      protected override global::System.Text.RegularExpressions.RegexRunner CreateInstance() => new Token32Runner();

      private sealed class Token32Runner : global::System.Text.RegularExpressions.RegexRunner
      {
        protected override void Scan(global::System.ReadOnlySpan<char> inputSpan)
        {
          if (this.TryFindNextPossibleStartingPosition(inputSpan) && !this.TryMatchAtCurrentPosition(inputSpan))
          {
            runtextpos = inputSpan.Length;
          }
        }

        private bool TryFindNextPossibleStartingPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;

          if (pos <= inputSpan.Length - 32 && pos == 0)
          {
            return true;
          }

          runtextpos = inputSpan.Length;
          return false;
        }

        private bool TryMatchAtCurrentPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          // Hex-only match (32 chars, optionally followed by a final newline)
          global::System.Int32 pos = runtextpos;
          global::System.Int32 matchStart = pos;
          global::System.ReadOnlySpan<char> slice = inputSpan.Slice(pos);

          if (pos != 0)
          {
            return false;
          }
          // Check we have at least 32 chars
          if ((uint)slice.Length < (uint)32)
          {
            return false;
          }
          // Check first 32 chars are hex digits
          if (global::System.MemoryExtensions.IndexOfAnyExcept(slice.Slice(0, 32), global::App.Launcher.RegexSettings.Token32Chars) >= 0)
          {
            return false;
          }

          // At end: if at last char, must be \n
          if ((uint)(33) < (uint)(slice.Length) || ((uint)(32) < (uint)(slice.Length) && slice[32] != '\n'))
          {
            return false;
          }

          pos += 32; // 32-char match
          runtextpos = pos;
          Capture(0, matchStart, pos);

          return true;
        }
      }
    }
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"System.Text.RegularExpressions.Generator", @"8.0.14.26413")]
  internal sealed class SuffixedTokenRegex : global::System.Text.RegularExpressions.Regex
  {
    private SuffixedTokenRegex()
    {
      pattern = global::App.Strings.StringTable.Text002();
      roptions = global::System.Text.RegularExpressions.RegexOptions.CultureInvariant;
      global::System.Text.RegularExpressions.Regex.ValidateMatchTimeout(global::App.Launcher.RegexSettings.MatchTimeout);
      internalMatchTimeout = global::App.Launcher.RegexSettings.MatchTimeout;
      factory = new SuffixedTokenRunnerFactory();
      capsize = 1;
    }

    internal static readonly SuffixedTokenRegex Instance = new SuffixedTokenRegex();

    private sealed class SuffixedTokenRunnerFactory : global::System.Text.RegularExpressions.RegexRunnerFactory
    {
      protected override global::System.Text.RegularExpressions.RegexRunner CreateInstance() => new SuffixedTokenRunner();

      private sealed class SuffixedTokenRunner : global::System.Text.RegularExpressions.RegexRunner
      {
        protected override void Scan(global::System.ReadOnlySpan<char> inputSpan)
        {
          if (this.TryFindNextPossibleStartingPosition(inputSpan) && !this.TryMatchAtCurrentPosition(inputSpan))
          {
            runtextpos = inputSpan.Length;
          }
        }

        private bool TryFindNextPossibleStartingPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;

          if (pos <= inputSpan.Length - 37 && pos == 0)
          {
            return true;
          }

          runtextpos = inputSpan.Length;
          return false;
        }

        private bool TryMatchAtCurrentPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;
          global::System.Int32 matchStart = pos;
          global::System.ReadOnlySpan<char> slice = inputSpan.Slice(pos);

          if (pos != 0)
          {
            return false;
          }
          // Check we have at least 37 chars
          if ((uint)slice.Length < (uint)37)
          {
            return false;
          }
          // Check first 32 chars are hex digits
          if (global::System.MemoryExtensions.IndexOfAnyExcept(slice.Slice(0, 32), global::App.Launcher.RegexSettings.Token32Chars) >= 0)
          {
            return false;
          }
          if (!global::System.MemoryExtensions.StartsWith(slice.Slice(32), (global::System.ReadOnlySpan<char>)global::App.Strings.StringTable.Text012()))
          {
            return false;
          }

          // At end: if at last char, must be \n
          if ((uint)(38) < (uint)(slice.Length) || ((uint)(37) < (uint)(slice.Length) && slice[37] != '\n'))
          {
            return false;
          }

          pos += 37; // 37-char match
          runtextpos = pos;
          Capture(0, matchStart, pos);

          return true;
        }
      }
    }
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"System.Text.RegularExpressions.Generator", @"8.0.14.26413")]
  internal sealed class Token64Regex : global::System.Text.RegularExpressions.Regex
  {
    private Token64Regex()
    {
      pattern = global::App.Strings.StringTable.Text003();
      roptions = global::System.Text.RegularExpressions.RegexOptions.CultureInvariant;
      global::System.Text.RegularExpressions.Regex.ValidateMatchTimeout(global::App.Launcher.RegexSettings.MatchTimeout);
      internalMatchTimeout = global::App.Launcher.RegexSettings.MatchTimeout;
      factory = new Token64RunnerFactory();
      capsize = 1;
    }

    internal static readonly Token64Regex Instance = new Token64Regex();

    private sealed class Token64RunnerFactory : global::System.Text.RegularExpressions.RegexRunnerFactory
    {
      protected override global::System.Text.RegularExpressions.RegexRunner CreateInstance() => new Token64Runner();

      private sealed class Token64Runner : global::System.Text.RegularExpressions.RegexRunner
      {
        protected override void Scan(global::System.ReadOnlySpan<char> inputSpan)
        {
          if (this.TryFindNextPossibleStartingPosition(inputSpan) && !this.TryMatchAtCurrentPosition(inputSpan))
          {
            runtextpos = inputSpan.Length;
          }
        }

        private bool TryFindNextPossibleStartingPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;

          if (pos <= inputSpan.Length - 64 && pos == 0)
          {
            return true;
          }

          runtextpos = inputSpan.Length;
          return false;
        }

        private bool TryMatchAtCurrentPosition(global::System.ReadOnlySpan<char> inputSpan)
        {
          global::System.Int32 pos = runtextpos;
          global::System.Int32 matchStart = pos;
          global::System.ReadOnlySpan<char> slice = inputSpan.Slice(pos);

          if (pos != 0)
          {
            return false;
          }
          // Check we have at least 64 chars
          if ((uint)slice.Length < (uint)64)
          {
            return false;
          }
          // Check first 64 chars are hex digits
          if (global::System.MemoryExtensions.IndexOfAnyExcept(slice.Slice(0, 64), global::App.Launcher.RegexSettings.Token64Chars) >= 0)
          {
            return false;
          }

          // At end: if at last char, must be \n
          if ((uint)(65) < (uint)(slice.Length) || ((uint)(64) < (uint)(slice.Length) && slice[64] != '\n'))
          {
            return false;
          }

          pos += 64; // 64-char match
          runtextpos = pos;
          Capture(0, matchStart, pos);

          return true;
        }
      }
    }
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute(@"System.Text.RegularExpressions.Generator", @"8.0.14.26413")]
  internal static class RegexSettings
  {
    /// <summary>Default timeout value set in <see cref="global::System.AppContext"/>, or <see cref="global::System.Text.RegularExpressions.Regex.InfiniteMatchTimeout"/> if no default was set.</summary>
    internal static readonly global::System.TimeSpan MatchTimeout = global::System.AppContext.GetData(global::App.Strings.StringTable.Text004()) is global::System.TimeSpan timeout ? timeout : global::System.Text.RegularExpressions.Regex.InfiniteMatchTimeout;

    /// <summary>Whether a match timeout was set via <see cref="global::System.AppContext"/>.</summary>
    internal static readonly bool HasCustomTimeout = MatchTimeout != global::System.Text.RegularExpressions.Regex.InfiniteMatchTimeout;

    /// <summary>Characters allowed in 64-character tokens.</summary>
    internal static readonly global::System.Buffers.SearchValues<char> Token64Chars = global::System.Buffers.SearchValues.Create((global::System.ReadOnlySpan<char>)global::App.Strings.StringTable.Text005());

    /// <summary>Characters allowed in 32-character tokens.</summary>
    internal static readonly global::System.Buffers.SearchValues<char> Token32Chars = global::System.Buffers.SearchValues.Create((global::System.ReadOnlySpan<char>)global::App.Strings.StringTable.Text006());
  }

  internal sealed class SourceStream : global::System.IO.Stream
  {
    private global::App.Launcher.IStreamReader _source;
    private long _position;
    private bool _disposed;

    public SourceStream(global::App.Launcher.IStreamReader source)
    {
      _source = source;
    }

    private void ThrowIfDisposed()
    {
      global::System.ObjectDisposedException.ThrowIf(_disposed, this);
    }

    /// <inheritdoc />
    public override bool CanRead => !_disposed;

    /// <inheritdoc />
    public override bool CanSeek => !_disposed;

    /// <inheritdoc />
    public override bool CanWrite => false;

    /// <inheritdoc />
    public override long Length
    {
      get
      {
        ThrowIfDisposed();
        return _source.Length;
      }
    }

    /// <inheritdoc />
    public override long Position
    {
      get
      {
        ThrowIfDisposed();
        return _position;
      }
      set
      {
        ThrowIfDisposed();
        if (value < 0)
        {
          throw new global::System.ArgumentOutOfRangeException(global::App.Strings.StringTable.Text007());
        }
        _position = value;
      }
    }

    /// <inheritdoc />
    public override int Read(byte[] buffer, int offset, int count)
    {
      return Read(global::System.MemoryExtensions.AsSpan(buffer, offset, count));
    }

    /// <inheritdoc />
    public override int Read(global::System.Span<byte> buffer)
    {
      ThrowIfDisposed();
      var result = _source.Read(_position, buffer); _position += result; return result;
    }

    /// <inheritdoc />
    public override long Seek(long offset, global::System.IO.SeekOrigin origin)
    {
      ThrowIfDisposed();

      long origPos, newPos;
      switch (origin)
      {
        case global::System.IO.SeekOrigin.Begin:
          origPos = 0;
          break;
        case global::System.IO.SeekOrigin.Current:
          origPos = _position;
          break;
        case global::System.IO.SeekOrigin.End:
          origPos = _source.Length;
          break;
        default:
          throw new global::System.ArgumentOutOfRangeException(global::App.Strings.StringTable.Text008());
      }

      newPos = checked(origPos + offset);
      if (newPos < 0)
      {
        throw new global::System.IO.IOException(global::App.Strings.StringTable.Text009());
      }

      Position = origPos = newPos;
      return origPos;
    }

    /// <inheritdoc />
    public override void Flush()
    {
      ThrowIfDisposed();
    }

    /// <inheritdoc />
    public override void SetLength(long value)
    {
      throw new global::System.NotSupportedException();
    }

    /// <inheritdoc />
    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new global::System.NotSupportedException();
    }

    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        _disposed = true;
        if (disposing)
        {
          _source.Dispose();
        }
      }

      base.Dispose(disposing);
    }
  }
}
