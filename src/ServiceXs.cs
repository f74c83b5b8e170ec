/*
 * Hosts an XML-RPC service whose handler object offers a ping, integer arithmetic and an
 * infix-expression translator. ServiceXs reads the port from a URL, registers one Bib instance
 * under the given path on an XmlRpcServer, and then starts the server. toFpp checks an infix
 * integer expression, converts it to postfix, and replays the postfix form as one assignment line
 * per operator.
 */
using System;

using System.Collections;

using System.Text;

using System.Net;




using Nwc.XmlRpc;



class ServiceXs {

    public ServiceXs(string urlHostPort, string pathServ) {

	int i = urlHostPort.LastIndexOf(":");

	int port = int.Parse(urlHostPort.Substring(i+1).Split('/')[0]);

	XmlRpcServer xs = new XmlRpcServer(port);

	xs.Add(pathServ, new Bib("XML-RPC", pathServ, port));

	Console.WriteLine("C# XML-RPC "+pathServ+" wait at: "+urlHostPort);

	// Start comes after Add, so the handler is registered before the server runs.
	xs.Start();

    }



    public static void Main(string[] args) {

	// Both the URL and the path must be given; otherwise the defaults are used.
	if(args.Length>1)

	    new ServiceXs(args[0], args[1]);

	else 

	    new ServiceXs("http://localhost:1001/", "Xs");

    }

}



public class Bib {

    string tip, pathServ;

    int port;



    public Bib(string tip, string pathServ, int port) {

	this.tip = tip;

	this.pathServ = pathServ;

	this.port = port;

    }



    public string ping() {

	string myHost = Dns.GetHostName();

	// Reports the first address returned for the local host name, the port, and the current time.
	return "C# "+tip+" "+pathServ+": "+myHost+" ("+Dns.GetHostAddresses(myHost)[0]+":"+port+") "+DateTime.Now;

    }



    public int add(int a, int b) {

	return a+b;

    }



    public int subtract(int a, int b) {

	return a-b;

    }



    public int multiply(int a, int b) {

	return a*b;

    }



    public int divide(int a, int b) {

	// A zero divisor raises DivideByZeroException, which is rethrown as a plain Exception whose
	// message includes the original.
	try { return a/b; }

	catch (Exception e) {

	    throw new Exception("divide: Impartire la zero"+e);

	}

    }

    public int mod(int a, int b) {

	try { return a%b; }

	catch (Exception e) {

	    throw new Exception("mod: Impartire la zero"+e);

	}

	}



    public int intPow(int a, int b) {

	int product = 1;

	try {

	    // When b is zero or negative the loop does not run and the result is 1; checked makes
	    // overflow throw, for example 2 raised to 31.
	    for (int i = 1; i <= b; i++)

		product = checked(product*a);

	    return product;

	}

	catch (Exception e) {

	    throw new Exception("intPow: depasire"+e);

	}

    }

    

    /// <summary>
    /// Returns the assignment steps, then the postfix string, then the trimmed input; any check
    /// that fails returns the input followed by an ERROR line instead.
    /// </summary>
    public string toFpp(string infix) {

	infix = infix.Trim();

	ArrayList list = new ArrayList();

	ArrayList values = new ArrayList();

	StringBuilder infBuilder = new StringBuilder(infix);

	char ch, inCh;

	string op0, op1, result;

	int i, len;

	// list is the operator stack and level indexes its top.
	int level = -1;	// empty operator stack

	string postfix = "";

	string pops = "";

	string steps = "";



	string ops = "+-*/%^";

	// Each digit is the priority of the operator at the same index in ops, so ^ binds tightest.
	string opsPri = "112223";

	string blanks = " \t\n\r";	// ignored characters

	string intCs = "0123456789";	// integers

	string validChars = intCs + ops + blanks + "()"; // valid chars

						       // remove blanks, add starting digit after open parenthesis

	for (i = infBuilder.Length-1; i >= 0; i--) {

	    ch = infBuilder[i];

	    // The scan runs right to left, so blanks after a "(" are already removed when the "(" is
	    // checked; "(-3" becomes "(0-3".
	    if (validChars.IndexOf(ch) == -1) return infix + "\nERROR caracter interzis!\n";

	    if (blanks.IndexOf(ch) >= 0) infBuilder.Remove(i, 1); // remove blank

	    // check char after open parenthesis

	    inCh = ' ';	

	    if (i < infBuilder.Length-1) inCh = infBuilder[i+1];

	    if (ch == '(') {

		if (inCh == '+') infBuilder.Remove(i+1,1);

		else if (inCh == '-') infBuilder.Insert(i+1,'0');

	    }

	} // end remove blanks



	// treat starting operand

	if (infBuilder.Length > 0) {

	    if (infBuilder[0] == '+') infBuilder.Remove(0, 1);

	    else if (infBuilder[0] == '-') infBuilder.Insert(0, '0');

	}



	// infix to postfix + syntax

	while (infBuilder.Length > 0) {

	    ch = infBuilder[0];

	    i = ops.IndexOf(ch);

	    if (Char.IsDigit(ch)) {

		for (i = 0; i < infBuilder.Length && Char.IsDigit(infBuilder[i]); i++);

		// Numbers are written as "#digits|"; pops gets one "#" per operand, and each emitted
		// operator removes one.
		postfix += "#"+infBuilder.ToString().Substring(0, i)+"|"; pops += "#"; 

		// Removes all but the last digit, which the common Remove(0, 1) at the loop end takes.
		infBuilder.Remove(0, i-1);

	    }

	    else if (i != -1) { // operator between operands

		while (true) {

		    if (level < 0) break;

		    len = ops.IndexOf(list[level].ToString());

		    // Pops operators of equal or higher priority, which makes ^ left-associative; "(" is
		    // not in ops, so it stops the popping.
		    if (len < 0 || opsPri[len] < opsPri[i]) break;

		    len = pops.Length; if (len < 2) return infix + "\nERROR operatori fara operanzi\n";

		    postfix = postfix + list[level]; 

		    pops = pops.Substring(0, len-1); 

		    list.RemoveAt(level);

		    level--;	// pop operator of higher or equal priority

		}

		list.Add(ch);

		level++;

	    }

	    else if (ch == '(') {

		list.Add(ch);

		level++;

	    }

	    else if (ch == ')') {

		while (true) {

		    if (level < 0) return infix + "\nERROR paranteze incorecte!\n";

		    op1 = (char)list[level]+""; 

		    list.RemoveAt(level);

		    level--;

		    if (op1.Equals("(")) break;

		    len = pops.Length; if (len < 2) return infix + "\nERROR operatori fara operanzi\n";

		    postfix = postfix + op1; 

		    pops = pops.Substring(0, len-1); 

		}

	    }

	    infBuilder.Remove(0, 1);    

	}



	while (level >= 0) {

	    if ((char)list[level] == '(') return infix + "\nERROR paranteze incorecte!\n";

	    len = pops.Length; if (len < 2) return infix + "ERROR operatori fara operanzi\n";

	    pops = pops.Substring(0, len-1); 

	    postfix = postfix + list[level]; 

	    list.RemoveAt(level);

	    level--;

	}



	// A valid expression leaves exactly one operand, so empty input also fails here.
	if (pops.Length != 1) return infix + "\nERROR prea multi operanzi\n";



	// postfix evaluation

	StringBuilder postBuilder = new StringBuilder(postfix);

	int temp = 0;



	while (postBuilder.Length > 0) {

	    ch = postBuilder[0];

	    if (ch == '#') {

		i = postBuilder.ToString().IndexOf("|");

		values.Add("\""+postBuilder.ToString().Substring(1, i-1)+"\"");

		postBuilder.Remove(0, i+1);

	    } 

	    else {

		postBuilder.Remove(0, 1);

		level = values.Count-1;

		op1 = (string)values[level];

		op0 = (string)values[level-1];

		// Two literals get a new temporary number; otherwise the operator reuses an existing
		// temporary. Example: "2*(3+4)" yields 0="3"+"4" and then 0="2"*0.
		if (op0[0]=='"' && op1[0]=='"') result=(temp++)+"";

		else if (op0[0]=='"') result = op1; 

		else result = op0;

		values[level-1] = result;

		values.RemoveAt(level);

		steps = steps+result+"="+op0+ch+op1+"\n";

	    }



	} // end ... while(postBuilder.Length > 0)

	// The last line names the temporary, or literal, that holds the final value.
	steps = steps+values[0]+"\n";



	return steps+postfix+"\n"+infix;

    }

}
