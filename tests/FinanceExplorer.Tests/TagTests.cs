/*
 * Tests Tag equality: tags with the same view and key match across the operators, Equals and
 * hashing, whatever their AccountID or Sequence.
 */
using System.Collections.Generic;
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class TagTests
    {
        [Fact]
        public void TagsMatchOnViewAndKeyAlone()
        {
            var byNumber = new Tag(Views.Trans, 5) { AccountID = "A" };
            // The key given as the number 5 and as the text "5" must still match, and the HashSet
            // lookup must find one by the other, so their hash codes must agree too.
            var byText = new Tag(Views.Trans, "5") { AccountID = "B", Sequence = 9 };

            Assert.True(byNumber == byText);
            Assert.True(byNumber.Equals(byText));
            Assert.False(byNumber == new Tag(Views.Investment, 5));
            Assert.False(byNumber == new Tag(Views.Trans, 6));
            Assert.Contains(byText, new HashSet<Tag> { byNumber });
        }

        [Fact]
        public void NullEqualsOnlyNull()
        {
            Tag none = null;

            Assert.True(none == null);
            Assert.False(new Tag(Views.Home) == none);
            Assert.False(none == new Tag(Views.Home));
            Assert.True(new Tag(Views.Home) != none);
        }
    }
}
