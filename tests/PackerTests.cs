/*
 * Checks that Packer turns text into something else and back again, and that Unpack returns null
 * for a packed string whose bytes were changed.
 */
using Xunit;

public class PackerTests {
	[Fact]
	public void PacksAndUnpacksTheSameText() {
		Packer packer = new Packer();
		string state = "3,1700000000,42\nguild data\nplayer data,with,commas";
		string packed = packer.Pack(state);
		Assert.NotEqual(state, packed);
		Assert.Equal(state, new Packer().Unpack(packed));
	}

	[Fact]
	public void RefusesAChangedByte() {
		Packer packer = new Packer();
		byte[] bytes = System.Convert.FromBase64String(packer.Pack(new string('x', 64)));
		// Flips bits in byte 20 of the decoded output.
		bytes[20] ^= 0x55;	// inside a middle block, so the padding still holds
		Assert.Null(packer.Unpack(System.Convert.ToBase64String(bytes)));
	}
}
