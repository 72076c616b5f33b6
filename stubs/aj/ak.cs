// Stand-in for the class aj.ak, which in the product hides its strings, secrets and addresses.
// It holds no string of its own and decodes nothing: each method returns the appSettings value
// stored under "aj.ak.<its name>", null when absent. A run or a test sets what it needs in its config.
// appSettings keys ignore case, so each capital letter of the name is written with a '^' before it
// (aj.ak.^M for M(), aj.ak.m for m()).
using System.Configuration;
using System.Text.RegularExpressions;

namespace aj
{
    internal static class ak
    {
        private static string V(string name) { return ConfigurationManager.AppSettings["aj.ak." + Regex.Replace(name, "[A-Z]", "^$0")]; }

        public static string A() { return V("A"); }
        public static string B() { return V("B"); }
        public static string C() { return V("C"); }
        public static string D() { return V("D"); }
        public static string E() { return V("E"); }
        public static string F() { return V("F"); }
        public static string G() { return V("G"); }
        public static string H() { return V("H"); }
        public static string I() { return V("I"); }
        public static string J() { return V("J"); }
        public static string K() { return V("K"); }
        public static string L() { return V("L"); }
        public static string M() { return V("M"); }
        public static string N() { return V("N"); }
        public static string O() { return V("O"); }
        public static string P() { return V("P"); }
        public static string Q() { return V("Q"); }
        public static string R() { return V("R"); }
        public static string S() { return V("S"); }
        public static string T() { return V("T"); }
        public static string U() { return V("U"); }
        public static string V() { return V("V"); }
        public static string W() { return V("W"); }
        public static string X() { return V("X"); }
        public static string Y() { return V("Y"); }
        public static string Z() { return V("Z"); }
        public static string a() { return V("a"); }
        public static string aA() { return V("aA"); }
        public static string aB() { return V("aB"); }
        public static string aC() { return V("aC"); }
        public static string aD() { return V("aD"); }
        public static string aE() { return V("aE"); }
        public static string aF() { return V("aF"); }
        public static string aG() { return V("aG"); }
        public static string aI() { return V("aI"); }
        public static string aa() { return V("aa"); }
        public static string ab() { return V("ab"); }
        public static string ac() { return V("ac"); }
        public static string ad() { return V("ad"); }
        public static string ae() { return V("ae"); }
        public static string af() { return V("af"); }
        public static string ag() { return V("ag"); }
        public static string ah() { return V("ah"); }
        public static string ai() { return V("ai"); }
        public static string b() { return V("b"); }
        public static string c() { return V("c"); }
        public static string d() { return V("d"); }
        public static string e() { return V("e"); }
        public static string f() { return V("f"); }
        public static string g() { return V("g"); }
        public static string h() { return V("h"); }
        public static string i() { return V("i"); }
        public static string j() { return V("j"); }
        public static string k() { return V("k"); }
        public static string l() { return V("l"); }
        public static string m() { return V("m"); }
        public static string n() { return V("n"); }
        public static string o() { return V("o"); }
        public static string p() { return V("p"); }
        public static string q() { return V("q"); }
        public static string r() { return V("r"); }
        public static string s() { return V("s"); }
        public static string t() { return V("t"); }
        public static string u() { return V("u"); }
        public static string v() { return V("v"); }
        public static string w() { return V("w"); }
        public static string x() { return V("x"); }
        public static string y() { return V("y"); }
        public static string z() { return V("z"); }
    }
}
