using System;
using System.Text;
using JSTP;
using JSTP.Rs;
using JSTP.Types;
using Xunit;

public class JstpTests
{
    [Fact]
    public void ParseAndSerializeRoundTrip()
    {
        // The text mixes quote styles, escapes, numbers written with a leading dot or an exponent,
        // undefined, array holes and spaces.
        var text = " { a : [1, -2.5, 3e2, .5], 'b c': \"x\\\"y\\n\\u0041\", d: 'it\\'s', e: true, f: false, g: null, h: undefined, i: [,1,], j: {} } ";
        var obj = (JSObject)JSRS.Parse (text);
        Assert.Equal (new[] { "a", "b c", "d", "e", "f", "g", "h", "i", "j" }, obj.GetKeys ());
        var a = (JSArray)obj ["a"];
        Assert.Equal (-2.5f, (float)(JSNumber)a [1]);
        Assert.Equal (300, (int)(JSNumber)a [2]);
        Assert.Equal (0.5f, (float)(JSNumber)a [3]);
        Assert.Equal ("x\"y\nA", (string)(JSString)obj ["b c"]);
        Assert.True ((JSBool)obj ["e"]);
        Assert.Null (obj ["g"]);
        Assert.Null (obj ["missing"]);
        // [,1,] yields two items: the leading hole becomes null and the trailing comma adds
        // nothing.
        Assert.Equal (2, ((JSArray)obj ["i"]).Length);
        // Output uses bare keys where possible, single quotes, and null for undefined. Parsing
        // that output gives the same text again.
        var wire = "{a:[1,-2.5,300,0.5],'b c':'x\"y\\nA',d:'it\\'s',e:true,f:false,g:null,h:null,i:[null,1],j:{}}";
        Assert.Equal (wire, obj.ToString ());
        Assert.Equal (wire, JSRS.Parse (wire).ToString ());
    }

    [Theory]
    [InlineData ("{a:1")]
    [InlineData ("[1 2]")]
    [InlineData ("'abc")]
    [InlineData ("{a:nope}")]
    [InlineData ("[1]]")]
    public void ParseRejectsBrokenText(string text)
    {
        Assert.Throws<FormatException> (() => JSRS.Parse (text));
    }

    [Fact]
    public void TryParseKeepsAPartialPacket()
    {
        var whole = "{callback:[1],ok:[1]}\0{event:[-1,'game'],runMain:[]}\0";
        // Packets end with \0. Any unfinished packet makes TryParse return null rather than only
        // the complete ones.
        Assert.Null (Packet.TryParse (Encoding.UTF8.GetBytes (whole + "{ping:[")));
        var packets = Packet.TryParse (Encoding.UTF8.GetBytes (whole + "{ping:[7]}\0"));
        Assert.Equal (3, packets.Length);
        Assert.Equal (Packet.PacketKind.Event, packets [1].Kind);
        Assert.Equal ("runMain", packets [1].PayloadIdentifier);
        Assert.Equal (Packet.PacketKind.Ping, packets [2].Kind);
        Assert.Equal (7, packets [2].Index);
    }
}
