/*
 * Tests of Solralia.Common helpers and models: SHA-256 hashing, MAC and e-mail string checks,
 * attribute-based model validation, registration UUIDs, Excel export through ClosedXML, and S3
 * upload, lookup and delete through the AWS SDK. Most tests call the helpers directly on in-memory
 * data. The S3 test creates a bucket with a random name on each run, so runs do not collide.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using ClosedXML.Excel;
using System.ComponentModel.DataAnnotations;
using Solralia.Common.Helpers;
using Solralia.Common.Models.Api;
using Solralia.Common.Models.DTO.v2;
using Solralia.Common.Models.RequestAndResponse;
using Solralia.Common.Models.RequestAndResponse.v2.Requests;
using Solralia.Common.Utility;

namespace Solralia.Common.Tests;

public class SolraliaCommonTests
{
    [Fact]
    public void HashIsLowercaseSha256AndNullThrows()
    {
        // Expects the lowercase hexadecimal digest of abc, and a null input must throw
        // ArgumentNullException.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashHelper.ComputeSha256Hash("abc"));
        Assert.Throws<ArgumentNullException>(() => HashHelper.ComputeSha256Hash(null!));
    }

    [Fact]
    public void MacAddressTakesHyphenAndDotFormsOnly()
    {
        // Groups of two separated by hyphens and groups of four separated by dots are accepted in
        // any letter case. Colons, five groups, extra characters around the address and blank text
        // are rejected, so the pattern is anchored at both ends.
        Assert.True("00-1A-2b-3C-4d-5E".IsMacAddress());
        Assert.True("001a.2b3c.4d5e".IsMacAddress());
        Assert.False("00:1A:2B:3C:4D:5E".IsMacAddress());
        Assert.False("00-1A-2B-3C-4D".IsMacAddress());
        Assert.False("x00-1A-2B-3C-4D-5Ey".IsMacAddress());
        Assert.False(" ".IsMacAddress());
    }

    [Fact]
    public void EmailFormatErrorAndEmptyAreFalse()
    {
        Assert.True("someone@example.com".IsEmail());
        Assert.False("someone at example".IsEmail());
        Assert.False("".IsEmail());
    }

    [Fact]
    public void ModelValidationAppliesTheAttributePatterns()
    {
        var product = new UserProductModel { UserId = 1, ProductId = 2, MacAddress = "00-1A-2B-3C-4D-5E", SerialNumber = "SN1", PurchaseLocaleId = 3 };
        Assert.True(product.IsValid());
        product.MacAddress = "00:1A:2B:3C:4D:5E";
        Assert.False(product.IsValid());
        product.MacAddress = "00-1A-2B-3C-4D-5E";
        product.PurchaseLocaleId = null;
        // PurchaseLocaleId is required, so null fails even with a valid MAC address.
        Assert.False(product.IsValid());
        // A null model counts as invalid instead of throwing.
        Assert.False(((UserProductModel)null!).IsValid());

        // UserEmailParameter validates only when the address is wrapped in double quotes.
        // CreateUserRequest accepts a plus sign and a long top-level domain.
        Assert.True(new UserEmailParameter { Email = "\"someone@example.com\"" }.IsValid());
        Assert.False(new UserEmailParameter { Email = "someone@example.com" }.IsValid());
        Assert.True(new CreateUserRequest { Auth0UserId = "a", FirstName = "F", LastName = "L", Email = "some+one@example.museum" }.IsValid());

        // A release form's minimum app versions are labelled by the platform they hold.
        var release = new FirmwareUpdateRequestModel { MinAndroidVersion = null! };
        var errors = new List<ValidationResult>();
        // Passing validateAllProperties as true runs every validation attribute, not only
        // Required. The error for MinAndroidVersion must then mention Android.
        Validator.TryValidateObject(release, new ValidationContext(release), errors, true);
        Assert.Contains("Android", errors.Single(e => e.MemberNames.Contains(nameof(release.MinAndroidVersion))).ErrorMessage);
    }

    [Fact]
    public void RegistrationUuidIsLowercaseEmailAndStableGuid()
    {
        var request = new AppUserRegistrationCreateRequestModel { Email = " Some.One@Example.COM " };
        // The UUID is the trimmed, lowercased email, a # and a GUID. It is the same on a second
        // read but differs for another request with the same email.
        var uuid = request.RegistrationUuid;
        Assert.StartsWith("some.one@example.com#", uuid);
        Assert.True(Guid.TryParse(uuid.Split('#')[1], out _));
        Assert.Equal(uuid, request.RegistrationUuid);
        Assert.NotEqual(uuid, new AppUserRegistrationCreateRequestModel { Email = "some.one@example.com" }.RegistrationUuid);
    }

    private record Row(string Name, int? Count);

    [Fact]
    public async Task ExportWritesHeaderAndTextRowsToXlsx()
    {
        // The header comes from the record's property names. The number 1 reads back as text and a
        // null Count as an empty cell, giving 3 used rows.
        var bytes = await ExportUtility.ExportListToExcel(new List<Row> { new("a", 1), new("b", null) });

        using var book = new XLWorkbook(new MemoryStream(bytes));
        var sheet = book.Worksheet(1);
        Assert.Equal(["Name", "Count"], new[] { sheet.Cell(1, 1).GetText(), sheet.Cell(1, 2).GetText() });
        Assert.Equal("1", sheet.Cell(2, 2).GetText());
        Assert.Equal("b", sheet.Cell(3, 1).GetText());
        Assert.Equal("", sheet.Cell(3, 2).GetText());
        Assert.Equal(3, sheet.LastRowUsed()!.RowNumber());

        // An empty list throws InvalidOperationException instead of producing a workbook.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ExportUtility.ExportListToExcel(new List<Row>()));
    }

    /// <summary>
    /// Runs against the S3 endpoint named by AWS_ENDPOINT_URL_S3 (moto_server on 127.0.0.1).
    /// </summary>
    [Fact]
    public async Task S3UploadIsFoundUnderItsSubDirectoryAndDeleted()
    {
        var creds = new BasicAWSCredentials("test", "test");
        var region = RegionEndpoint.USEast1;
        using var s3 = new AmazonS3Client(creds, region);
        var bucket = "tests-" + Guid.NewGuid().ToString("N");
        await s3.PutBucketAsync(bucket);

        // The stream overload stores the object under subdirectory/fileName, here firmware/fw.bin.
        await AmazonS3Utility.UploadStreamToS3(creds, region, bucket, "fw.bin", "firmware", new MemoryStream("image"u8.ToArray()));
        using (var read = await s3.GetObjectAsync(bucket, "firmware/fw.bin"))
            Assert.Equal("image", await new StreamReader(read.ResponseStream).ReadToEndAsync());
        Assert.True(await AmazonS3Utility.DoesFileExist(creds, region, bucket, "fw.bin", "firmware"));

        var local = Path.GetTempFileName();
        await File.WriteAllTextAsync(local, "local");
        // This overload takes a local file path, with the bucket in a different position. An empty
        // subdirectory puts the object at the bucket root as notes.txt.
        await AmazonS3Utility.UploadStreamToS3(creds, region, local, "notes.txt", bucket, "");
        Assert.True(await AmazonS3Utility.DoesFileExist(creds, region, bucket, "notes.txt", ""));

        await s3.DeleteObjectAsync(bucket, "notes.txt");
        // After the delete, the existence check must report false.
        Assert.False(await AmazonS3Utility.DoesFileExist(creds, region, bucket, "notes.txt", ""));
    }
}
