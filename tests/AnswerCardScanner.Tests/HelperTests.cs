/*
 * Checks pure helpers: how OssUploadInfo stores part ETags and derives its progress and status
 * text, the byte and string extensions for hex, hashing, compression and AES, and the machine code
 * from HardWareTool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aliyun.OSS;
using AnswerCardScannerPro;
using AnswerCardScannerPro.AliOSS;
using AnswerCardScannerPro.Utils;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class HelperTests
    {
        [Fact]
        public void UploadInfoKeepsItsETagsAndShowsItsProgress()
        {
            var info = new OssUploadInfo { ETagList = new List<PartETag> { new PartETag(1, "aaa"), new PartETag(2, "bbb") } };
            // Each part is written as its number, a colon, its ETag and a semicolon.
            var text = info.GetETagString();
            Assert.Equal("1:aaa;2:bbb;", text);
            // Malformed entries are skipped when parsing: "x" has no colon and "y:1" has no
            // numeric part number, while "3:" is kept with an empty ETag, giving parts 1, 2 and 3.
            info.SetETagListFromString(text + "x;3:;y:1;");
            Assert.Equal(new[] { 1, 2, 3 }, info.ETagList.Select(p => p.PartNumber));
            info.SetETagListFromString("null");
            Assert.Empty(info.ETagList);

            info.TaskType = 1;
            info.TotalParts = 6;
            info.NextStartPart = 3;
            // The expected figures fit NextStartPart*100/(TotalParts+1) truncated: 300/7 gives 42
            // and 600/7 gives 85.
            Assert.Equal("42%", info.Progress);
            Assert.Equal("正在上传", info.StatusStr);
            info.NextStartPart = 6;
            Assert.Equal("85%", info.Progress);
            info.Status = 1;
            // Status 1 shows 100% whatever the part counts are.
            Assert.Equal("100%", info.Progress);
            Assert.Equal("上传成功", info.StatusStr);
            info.IsPause = true;
            // IsPause wins over Status 1 and shows the failure text.
            Assert.Equal("上传失败", info.StatusStr);
        }

        [Fact]
        public void StringExtensionsEncodeHashCompressAndEncrypt()
        {
            var bytes = "答题卡 answer".ToUTF8Bytes();
            Assert.Equal("0A1B", new byte[] { 10, 27 }.ToHexString());
            Assert.Equal("0a1b", new byte[] { 10, 27 }.ToLHexString());
            Assert.Equal(new byte[] { 10, 27 }, "0A1B".HexStringToBytes());
            Assert.Equal("0a1b", new byte[] { 10, 27 }.GetHexString());
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", "hello".ToMD5Bytes().ToLHexString());
            Assert.Equal("2CF24DBA5FB0A30E26E83B2AC5B9E29E1B161E5C1FA7425E73043362938B9824", "hello".ToSHA256Bytes().ToUHexString());

            Assert.Equal(bytes, bytes.ToCompressBytes().ToDecompressBytes());
            // Bytes that are not compressed data decompress to null rather than throwing.
            Assert.Null(new byte[] { 1, 2, 3 }.ToDecompressBytes());

            var key = "00112233445566778899aabbccddeeff".HexStringToBytes();
            // The 32 hex digits give a 16-byte key; because the ECB/PKCS7 decryptor reads the same
            // output, ToAESEncryptBytes must use that mode.
            var sealedBytes = bytes.ToAESEncryptBytes(key);
            Assert.Equal(bytes, sealedBytes.ToAESDecryptBytes(key));
            Assert.Equal(bytes, sealedBytes.ToAESDecryptECB_PKCS7(key));
            // Given the hex key and the Base64 ciphertext, Utils.AESEncrypt returns the plaintext.
            Assert.Equal("答题卡 answer", Utils.AESEncrypt("00112233445566778899aabbccddeeff", sealedBytes.ToBase64String()));
        }

        [Fact]
        public void MachineCodeIsFortyUpperCaseHexCharacters()
        {
            var code = HardWareTool.CurrentMachineCode;

            Assert.Matches("^[0-9A-F]{40}$", code);
            // The static machine code and a new instance's Hash must agree.
            Assert.Equal(code, new HardWareTool().Hash);
        }
    }
}
