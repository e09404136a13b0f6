/*
 * Checks MdkUtil.MaskJson against upper-case item names that match keys in any casing and at any
 * depth of objects and arrays, including a top-level array.
 */
using jp.norvazo.tercerog.mdk;
using Xunit;

namespace tgMdk.Tests
{
    public class MaskingTests
    {
        private static readonly string[] Items = { "CARDNUMBER", "MAILADDR", "MAILADDRESS", "SECRET" };

        /// <summary>
        /// Card numbers drop dashes and keep the first six and last two digits, a short one like
        /// 1234-5678 is starred whole, mail addresses keep the part from '@', other items are
        /// starred per character, and numeric values and unlisted keys stay as they are.
        /// </summary>
        [Theory]
        [InlineData("{\"cardNumber\":\"4111-1111-1111-1111\"}", "{\"cardNumber\":\"411111********11\"}")]
        [InlineData("{\"cardNumber\":\"1234-5678\"}", "{\"cardNumber\":\"********\"}")]
        [InlineData("{\"mailAddress\":\"taro@example.com\"}", "{\"mailAddress\":\"****@example.com\"}")]
        [InlineData("{\"secret\":\"abc\"}", "{\"secret\":\"***\"}")]
        [InlineData("{\"CARDNUMBER\":\"4111111111111111\",\"MailAddr\":\"a@b\"}", "{\"CARDNUMBER\":\"411111********11\",\"MailAddr\":\"*@b\"}")]
        [InlineData("{\"pay\":{\"card\":{\"cardNumber\":\"4111111111111111\"}},\"list\":[{\"secret\":\"xy\"},[{\"mailAddr\":\"ab@c\"}]]}",
            "{\"pay\":{\"card\":{\"cardNumber\":\"411111********11\"}},\"list\":[{\"secret\":\"**\"},[{\"mailAddr\":\"**@c\"}]]}")]
        [InlineData("[{\"cardNumber\":\"4111111111111111\"}]", "[{\"cardNumber\":\"411111********11\"}]")]
        [InlineData("{\"cardNumber\":4111111111111111,\"orderId\":\"4111111111111111\"}", "{\"cardNumber\":4111111111111111,\"orderId\":\"4111111111111111\"}")]
        public void MaskJson_MasksListedItems(string json, string expected)
        {
            Assert.Equal(expected, MdkUtil.MaskJson(json, Items));
        }
    }
}
