/*
 * Number parsing and display helpers: integer parsing that yields 0 on bad input, suffixed short
 * numbers, flooring to shown precision, clock-style durations and spacing camel-case words.
 */
using System.Text;
using UnityEngine;

public class FormatNum
{
	private static string[] NUMBER_SUFFIXES={ "K","M","B","T" };
	
	public static int ParseInt(string str){
		int num;
		return int.TryParse(str,out num)?num:0;
	}
	public static long ParseLong(string str){
		long num;
		return long.TryParse(str,out num)?num:0;
	}
	/// <summary>
	/// The first shrink happens only above 99999, later ones above 9999, capped at T, and the
	/// result is floored to one decimal: 123456 becomes "123.4K", 12345678 becomes "12.3M".
	/// </summary>
	public static string Format(float num,bool withSign=false){
		int thousands = 0;
		for(int bigger=99999;thousands<NUMBER_SUFFIXES.Length&&Mathf.Abs(num)>bigger;++thousands){ 
			num/=1000f;
			bigger=9999;
		}
		num=Mathf.Floor(num*10)/10;
		string suffix=thousands>0?NUMBER_SUFFIXES[thousands-1]:string.Empty;
		return withSign?num.ToString("+0.#;-0.#")+suffix:num.ToString("0.#")+suffix;
	}
	/// <summary>
	/// Returns the value Format would show as a plain number: 123456 gives 123400.
	/// </summary>
	public static long FloorDispSD(float num){
		int thousands=0;
		int bigger=99999;
		while(Mathf.Abs(num)>(float)bigger){
			++thousands;
			num/=1000f;
			if(thousands>0){ bigger=9999; }
		}
		num=Mathf.Floor(num*10)/10;
		return (long)(num*Mathf.Pow(1000f,thousands));
	}
	/// <summary>
	/// Keeps two leading digits: 4567 gives 4500.
	/// </summary>
	public static long Floor2SD(long num){
		int tens=0;
		for(int bigger=99;Mathf.Abs(num)>bigger;num/=10){ ++tens; }
		return (long)(num*Mathf.Pow(10f,tens));
	}
	/// <summary>
	/// 3725 gives "1:02:05"; a max of an hour or more forces the hour field, so 125 gives "0:02:05"
	/// rather than "2:05".
	/// </summary>
	public static string FormatSecs(long secs,long max){
		if(secs<0){ secs=0; }
		long minPart=secs/60;
		secs-=minPart*60;
		long hour=minPart/60;
		minPart-=hour*60;
		StringBuilder sb=new StringBuilder();
		if(hour>=1||max>=60*60){
			sb.Append(hour).Append(':').Append(minPart.ToString("00")).Append(':').Append(secs.ToString("00"));
		} else{
			sb.Append(minPart).Append(':').Append(secs.ToString("00"));
		}
		return sb.ToString();
	}
	/// <summary>
	/// Capitalises the first letter and adds a space before a capital that follows a non-space,
	/// non-capital character: "maxHealth" gives "Max Health".
	/// </summary>
	public static string CamelSpace(string str){
		if(str==null || str.Length==0){ return str; }
		StringBuilder sb=new StringBuilder();
		sb.Append(char.ToUpper(str[0]));
		for(int i=1;i<str.Length;++i){
			if(char.IsUpper(str[i]) && str[i-1]!=' ' && !char.IsUpper(str[i-1])){ sb.Append(' '); }
			sb.Append(str[i]);
		}
		return sb.ToString();
	}
}
