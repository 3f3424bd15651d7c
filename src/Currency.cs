/*
 * Builds rich-text strings that show a currency icon, a sprite from the "currency" asset named
 * after the enum member, optionally preceded by an amount.
 */
using System.Text;

public class Currency{
	public enum Id{ coin,gem,point,dust,small,medium,large,huge,key,ticket,food,wood,star,arrow,book,xp,star2 }
	public static string Format(Currency.Id curr){
		StringBuilder sb=new StringBuilder();
        sb.Append("<sprite=\"currency\" name=\"").Append(curr.ToString()).Append("\">");
		return sb.ToString();
	}
	public static string Format(Currency.Id curr,float val,string color=null){
		StringBuilder sb=new StringBuilder();
		if(color!=null){ sb.Append("<color=").Append(color).Append(">"); }
		// Amounts get K/M/B/T suffixes, so 250000 shows as "250K"; only the number sits inside the
		// color tag.
		sb.Append(FormatNum.Format(val,false));
		if(color!=null){ sb.Append("</color>"); }
		sb.Append("<sprite=\"currency\" name=\"").Append(curr.ToString()).Append("\">");
        return sb.ToString();
	}
}
