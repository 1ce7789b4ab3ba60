using Parser.Parsers.PornHub;
using Xunit;

namespace Parser.Tests
{
    public class PornHubDecryptionTests
    {
        [Fact]
        public void LinkEncryptedWithTheTitleAsPasswordDecrypts()
        {
            // made with openssl: key half = aes-256-ecb -nopad of the zero-padded title's first 16 bytes, keyed by the padded title;
            // then aes-256-ctr with key = half + half, iv = nonce 0102030405060708 + 8 zero bytes; base64 of nonce + ciphertext
            const string encrypted = "AQIDBAUGBwiDUCtWxpT3JgTtaDjQdfYjn40ijkTbGKbqdv0ScaTGJFiMDfFmythsHlb/X7nFXfvRHITlG4ApbeRrnhwApXQxRv4RtdyAuBHBed8HbPsYABJh1ZA=";

            Assert.Equal("https://cdn1b.video.pornhub.com/videos/201501/01/1234567/720P_1500K_1234567.mp4?rs=1",
                         PornHubDecryptionUtils.DecryptLink(encrypted, "Funny cat video"));
        }
    }
}
