/*
 * Evaluates a space-separated integer formula of +, - and * in BigInteger arithmetic, with *
 * binding tighter than + and -, and logs the result; setting Calculate runs one evaluation on the
 * next Update.
 */
using System;
using UnityEngine;
using System.Numerics;

//Calculator program useful for unity testing
//Based on BigIntegers
public class Calculator : MonoBehaviour
{
    public string userinput;
    public bool Calculate = false;

    // Update is called once per frame
    void Update()
    {
        if (Calculate)
        {
            // Cleared before evaluating so each request runs once, even if evaluation throws.
            Calculate = false;
            EvaluateFormula(userinput);
        }
    }

    public void EvaluateFormula(string formula)
    {
        string[] tokens = formula.Split(' ');

        BigInteger result = 0;
        BigInteger operand = 0;
        char lastOperator = '+';
        bool multiplying = false;
        // term is the signed value last added to result, so a following * can take it back out and
        // add the product; for "2 - 3 * 4", 3 leaves result -1 and term -3, then 4 gives product
        // -12 and result -1 + 3 - 12 = -10.
        BigInteger term = 0;

        foreach (string token in tokens)
        {
            if (token.Length == 0)
            {
                continue;
            }
            if (BigInteger.TryParse(token, out operand))
            {
                if (multiplying)
                {
                    BigInteger product = term * operand;
                    result = result - term + product;
                    term = product;
                    multiplying = false;
                }
                else
                {
                    result = PerformOperation(result, operand, lastOperator);
                    term = lastOperator == '-' ? -operand : operand;
                }
            }
            else if (token[0] == '*')
            {
                multiplying = true;
            }
            else
            {
                // Any other token becomes the pending operator; PerformOperation throws
                // ArgumentException when a number follows one that is not +, - or *.
                lastOperator = token[0];
            }
        }

        if (multiplying)
        {
            result = PerformOperation(result, operand, '*');
        }

        Debug.Log("Result: " + result.ToString());
    }

    private BigInteger PerformOperation(BigInteger num1, BigInteger num2, char op)
    {
        switch (op)
        {
            case '+':
                return num1 + num2;
            case '-':
                return num1 - num2;
            case '*':
                return num1 * num2;
            default:
                throw new ArgumentException("Unsupported operator: " + op);
        }
    }
}
