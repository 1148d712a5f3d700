using Xunit;
public class Smoke { [Fact] public void IndexOf() { Assert.Equal(-1, ElmeVo.ArrayExtensions.IndexOf(new[] { 1, 2 }, 3)); } }
