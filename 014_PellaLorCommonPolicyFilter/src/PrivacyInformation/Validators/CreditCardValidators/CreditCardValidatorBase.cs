/*
 * Holds the shared logic for credit card validators. Each subclass passes its GUID, its
 * digit-length range, its allowed leading-digit prefixes, its icon, its title and its precision to
 * the constructor. Validate pulls the digits out of a match using a separator rule, checks the
 * length range, then the prefixes, and runs a Luhn check last. Subclasses can override Validate to
 * combine several rule sets through the protected static overloads.
 */
using global::System;
using global::System.Collections.Generic;
using global::PellaLor.Common;
using global::PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators {
internal abstract class CreditCardValidatorBase : ICreditCardValidator {
	private readonly Guid _validatorGuid;
	private readonly int _minLength;
	private readonly int _maxLength;
	private readonly int[][] _validPrefixes;
	private readonly string _iconFilename;
	private readonly string _iconCss;
	private readonly string _title;
	private readonly ValidationPrecisionEnum _validationPrecision;

	/// <summary>
	/// A null validPrefixes means any leading digits are accepted. The length range also feeds the
	/// parser returned by Parser.
	/// </summary>
	protected CreditCardValidatorBase(Guid validatorGuid, int minLength, int maxLength, int[][] validPrefixes, string iconFilename, string iconCss, string title, ValidationPrecisionEnum validationPrecision) {
		_validatorGuid = validatorGuid;
		_minLength = minLength;
		_maxLength = maxLength;
		_validPrefixes = validPrefixes;
		_iconFilename = iconFilename;
		_iconCss = iconCss;
		_title = title;
		_validationPrecision = validationPrecision;
	}

	public virtual bool Validate(string match) {
		return Validate(match, _validPrefixes, _minLength, _maxLength);
	}
	
	public ValidationPrecisionEnum ValidationPrecision {
		get {
			return _validationPrecision;
		}
	}

	public Guid ValidatorGuid {
		get {
			return _validatorGuid;
		}
	}

	public IValidatorParser Parser {
		get {
			// A new parser pair is built on every read, sized to this validator's length range.
			return new ValidatorParser(this, new CreditCardValidatorParser(_minLength, _maxLength));
		}
	}
	
	public String IconCss {
		get { return _iconCss; }
	}

	public virtual String GetTitle(int languageID) {
		return _title;
	}

	protected static bool Validate(string match, int[][] validPrefixDigits, int minLength, int maxLength) {
		return Validate(match, validPrefixDigits, minLength, maxLength, HelperValidator.IsDefaultSeparator);
	}

	protected static bool Validate(string match, int[][] validPrefixDigits, int minLength, int maxLength, Func<char, bool> funcSeparatorCheck) {
		// A null digit list means the match could not be turned into digits, and it is rejected.
		List<int> digitList = HelperValidator.GetDigitList(match, funcSeparatorCheck);
		if (digitList == null) {
			return false;
		}
		
		bool valid = digitList.Count >= minLength && digitList.Count <= maxLength;
		
		// The first prefix whose digits all match decides the result through the Luhn check. Amex
		// digits beginning 3,7 skip {3,4}, match {3,7} and go to Luhn. Indexing digitList[s] is
		// only safe because no prefix is longer than minLength.
		if (valid && validPrefixDigits != null) {
			for (int i = 0, len = validPrefixDigits.Length; i != len; i++) { 
				bool prefixOk = true;
				int[] validDigitPrefix = validPrefixDigits[i];
				for (int s = 0, slen = validDigitPrefix.Length; s != slen; s++) {
					if (validDigitPrefix[s] != digitList[s]) {
						prefixOk = false;
						break;
					}
				}
				if (prefixOk) {
					return HelperValidator.LuhnCheck(digitList);
				}
			}
			// If no prefix matched, the match is rejected even when its Luhn sum is correct.
			return false;
		}
		
		// Without prefixes only the length and the Luhn sum count. When the length fails, the
		// short-circuit skips Luhn.
		return valid && HelperValidator.LuhnCheck(digitList);
	}
}
}
